// Stand-in of the engine's Camera, Light, ReflectionProbe, RenderSettings, DynamicGI and LayerMask
// (the engine is not available here): their settings are kept, nothing is rendered.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private Rect m_Rect = new Rect(0, 0, 1, 1);
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where the field of view can also be set.
        /// </summary>
        public float fieldOfView
        {
            get { return m_FieldOfView; }
        }

        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        /// <summary>
        /// Computed from rect and Screen here and cannot be set, unlike Unity, where the aspect can
        /// be assigned.
        /// </summary>
        public float aspect
        {
            get { return m_Rect.width * Screen.width / (m_Rect.height * Screen.height); }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_SpotAngle = 30f;
        [SerializeField] private float m_Intensity = 1f;

        public float range
        {
            get { return m_Range; }
            set { m_Range = value; }
        }

        public float spotAngle
        {
            get { return m_SpotAngle; }
            set { m_SpotAngle = value; }
        }

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        [SerializeField] private Vector3 m_Size = new Vector3(10, 10, 10);

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here, while Unity updates the environment lighting.
        /// </summary>
        public static void UpdateEnvironment()
        {
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// The engine's built-in layers; other names are -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            // A layer named in a project's settings also gives -1 here, unlike Unity.
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }

    /// <summary>
    /// Records the lines drawn in this frame in Host.DrawnLines (world space).
    /// </summary>
    public static class GL
    {
        public const int LINES = 1;
        static readonly System.Collections.Generic.Stack<Matrix4x4> stack = new System.Collections.Generic.Stack<Matrix4x4>();
        static readonly System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
        static Matrix4x4 matrix = Matrix4x4.identity;
        static UnityEngine.Color color = UnityEngine.Color.white;

        public static void PushMatrix()
        {
            stack.Push(matrix);
        }

        public static void PopMatrix()
        {
            matrix = stack.Count > 0 ? stack.Pop() : Matrix4x4.identity;
        }

        public static void MultMatrix(Matrix4x4 m)
        {
            matrix = matrix * m;
        }

        public static void Begin(int mode)
        {
            // The mode is ignored, and End always pairs points into lines, unlike Unity, where
            // Begin also takes triangles, quads and strips.
            points.Clear();
        }

        public static void Color(UnityEngine.Color c)
        {
            color = c;
        }

        public static void Vertex3(float x, float y, float z)
        {
            points.Add(matrix.MultiplyPoint3x4(new Vector3(x, y, z)));
        }

        public static void End()
        {
            for (int i = 0; i + 1 < points.Count; i += 2)
            {
                Host.DrawnLines.Add((points[i], points[i + 1], color));
            }
            points.Clear();
        }
    }
}
