// Stand-in of the engine's Material, Shader, Texture2D and Sprite (the engine is not available
// here): properties and keywords are kept, nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        readonly List<string> keywords = new List<string>();
        int queue = -1;
        static Material defaultMaterial;

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new List<string>(source.keywords);
            queue = source.queue;
        }

        internal static Material Default
        {
            get
            {
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                }
                return defaultMaterial;
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return Get<Texture>(Shader.PropertyToID("_MainTex")); }
            set { properties[Shader.PropertyToID("_MainTex")] = value; }
        }

        /// <summary>
        /// -1 stands for the shader's own queue.
        /// </summary>
        public int renderQueue
        {
            // Any shader counts as queue 2000 here, while Unity reads the shader's own queue, such
            // as 3000 for transparent ones.
            get { return queue == -1 ? 2000 : queue; }
            set { queue = value; }
        }

        T Get<T>(int id)
        {
            return properties.TryGetValue(id, out var value) && value is T t ? t : default;
        }

        public void SetFloat(string name, float value)
        {
            properties[Shader.PropertyToID(name)] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(Shader.PropertyToID(name));
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetColor(string name, Color value)
        {
            properties[Shader.PropertyToID(name)] = value;
        }

        public Color GetColor(string name)
        {
            return Get<Color>(Shader.PropertyToID(name));
        }

        public void SetVector(int nameID, Vector4 value)
        {
            properties[nameID] = value;
        }

        public Vector4 GetVector(int nameID)
        {
            return Get<Vector4>(nameID);
        }

        public Vector4 GetVector(string name)
        {
            return GetVector(Shader.PropertyToID(name));
        }

        public bool HasProperty(string name)
        {
            // True only once a value was set here, unlike Unity, which also answers true for every
            // property the shader declares.
            return properties.ContainsKey(Shader.PropertyToID(name));
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
            {
                keywords.Add(keyword);
            }
        }

        public void EnableKeyword(in LocalKeyword keyword)
        {
            EnableKeyword(keyword.name);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }

        public LocalKeyword[] enabledKeywords
        {
            get { return keywords.Select(k => new LocalKeyword(shader, k)).ToArray(); }
        }

        public void CopyMatchingPropertiesFromMaterial(Material mat)
        {
            // All properties are copied here, while Unity copies only those that both shaders
            // declare.
            foreach (var pair in mat.properties)
            {
                properties[pair.Key] = pair.Value;
            }
        }

        public bool SetPass(int pass)
        {
            // Always true and activates nothing here.
            return true;
        }
    }

    /// <summary>
    /// One shader per name; property ids are stable and never zero.
    /// </summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            lock (shaders)
            {
                // Any name makes a new shader here, while Unity returns null for a shader it
                // cannot find.
                if (!shaders.TryGetValue(name, out var shader))
                {
                    shader = new Shader { name = name };
                    shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }

        /// <summary>
        /// Takes PNG data; other data is refused. Nothing is decoded, as nothing is drawn.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            // Unity also decodes JPG data and resizes the texture; this stub does neither.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            return data.Length >= 8 && data.Take(8).SequenceEqual(signature);
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }
}

namespace UnityEngine.Rendering
{
    public readonly struct LocalKeyword
    {
        public LocalKeyword(Shader shader, string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0
    }
}
