/*
 * Turns a CAD file into a Unity GameObject hierarchy. GetCADString either asks the native library
 * to convert the file to X3D text or reads an .x3d file already beside the input. During a
 * conversion, a file watcher copies the last line of the matching .log file into a shared
 * ProgressLogs entry. SetCADScene hands the text to a new CADImporter, whose ReadCAD parses it and
 * walks the Scene tree through ReadNode, building meshes, materials and edge lines and reusing
 * DEF/USE targets through per-instance dictionaries. TaskImport runs the conversion on a worker
 * task and posts the Unity object building back to the caller's SynchronizationContext, while
 * GetProgress lets callers poll the progress text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Threading;

namespace CADImporter_V2
{
/// <summary>
/// Static members run the conversion and progress reporting. Instance fields hold state for a
/// single scene build, and SetCADScene makes a new importer for every call, so these caches start
/// empty each time.
/// </summary>
public class CADImporter
{
    /// <summary>
    /// Native code calls this with a pointer to message bytes and their length; LogMessageFromCpp
    /// reads exactly iSize bytes as ANSI text.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogDelegate(IntPtr message, int iSize);
    /// <summary>
    /// Hands the managed log callback to the native library so its messages appear in the Unity
    /// console.
    /// </summary>
    [DllImport("CADImportv2" , EntryPoint = "InitCSharpDelegate", CallingConvention = CallingConvention.Cdecl)]
    public static extern void InitCSharpDelegate(LogDelegate log);
    /// <summary>
    /// Converts the file at stpPath and returns a pointer to the resulting text, which GetCADString
    /// reads as a null-terminated ANSI string.
    /// </summary>
    [DllImport("CADImportv2", EntryPoint = "CADImport")]
    private static extern IntPtr  CADImport(string stpPath, float quality = 5.0f, bool edge = true, bool GDT = true, bool saveFile = false);
    
    [AOT.MonoPInvokeCallback(typeof(LogDelegate))]//使C#函数可以被其他语言调用
    public static void LogMessageFromCpp(IntPtr message, int iSize)
    {
        // The length is passed explicitly, so the native message needs no terminating null.
        Debug.Log(Marshal.PtrToStringAnsi(message, iSize));
    }
    // The native side keeps the callback, so the delegate is held here and never collected.
    private static readonly LogDelegate logDelegate = LogMessageFromCpp;
    /// <summary>
    /// Called at the start of every GetCADString, so the callback is registered again before each
    /// conversion.
    /// </summary>
    public static void ShowLog()//输出Log
    {
        InitCSharpDelegate(logDelegate);
    }


    /// <summary>
    /// Transform GameObjects keyed by their id attribute, filled in ReadNode; a later USE with the
    /// same name copies that object's children.
    /// </summary>
    private Dictionary<string, GameObject> DefToObjMap = new Dictionary<string, GameObject>();
    /// <summary>
    /// Appearances keyed by their DEF attribute, so a later Appearance with a matching USE returns
    /// the same AppearanceInfo.
    /// </summary>
    private Dictionary<string, AppearanceInfo> AppearanceInfoMap = new Dictionary<string, AppearanceInfo>();
    /// <summary>
    /// Materials keyed by MaterialInfo.name (the X3D id), so shapes with the same material share
    /// one Unity Material.
    /// </summary>
    private Dictionary<string, Material> MaterialMap = new Dictionary<string, Material>();
    /// <summary>
    /// Counter for naming standalone edge shapes Line_1, Line_2 and so on within one import.
    /// </summary>
    private int lineIndex = 0;

    /// <summary>
    /// Created on the first conversion; GetProgress returns null until then.
    /// </summary>
    public static List<ProgressLog> ProgressLogs;
    // Conversion tasks, the log watcher and the main thread share the list through this lock.
    private static readonly object progressLock = new object();
    /// <summary>
    /// Progress for one conversion, matched to the watcher's events by path.
    /// </summary>
    public class ProgressLog
    {
        /// <summary>
        /// Set to 3 when GetCADString creates the entry.
        /// </summary>
        public int count;
        /// <summary>
        /// Full path of the .log file that sits beside the input, using the forward slashes found
        /// in the input path.
        /// </summary>
        public string path;
        /// <summary>
        /// Starts as a fixed reading message and is replaced by the last line of the .log file
        /// whenever the watcher sees the file change.
        /// </summary>
        public string currentLog;
    }

    /// <summary>
    /// Builds a "Box" object under parent that uses Unity's built-in cube mesh, scaled by the size
    /// attribute. No renderer is added here; ReadShape adds one.
    /// </summary>
    private GameObject ReadBox(XmlNode boxNode, GameObject parent)
    {
        // Read Box size into a vector.
        Vector3 size = Tools.Vector3FromAttribute(boxNode, "size", 1);

        // Create a new GameObject with a BoxCollider, and scale it appropriately.
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);

        // Create a new parent object, temporarily parent us onto it.
        GameObject newparent = new GameObject("Box");
        // worldPositionStays is false, so the new object keeps an identity local transform
        // relative to parent before the scale is applied.
        newparent.transform.SetParent(parent.transform, false);
        // The built-in cube is one unit on each side, so scaling by size gives the box its X3D
        // dimensions.
        newparent.transform.localScale = size;

        var meshFilter = newparent.AddComponent<MeshFilter>();
        // Only the shared built-in mesh is borrowed, so destroying the temporary cube below leaves
        // the mesh in use.
        meshFilter.mesh = cube.GetComponent<MeshFilter>().sharedMesh;

        // Destroy the no-longer-needed Cube. (Falling back on its BoxColliders etc is unlikely to be predictable.)
        UnityEngine.Object.DestroyImmediate(cube);

        return newparent;
    }

    /// <summary>
    /// Builds the triangle mesh of an IndexedFaceSet onto parent itself. It adds parent's
    /// MeshFilter and splits the mesh into one submesh and material per vertex colour when colours
    /// are present. When edgesCoordIndex is given, it also attaches an EdgesLines component with
    /// the edge polyline. It returns a list holding parent only when this call created the
    /// MeshFilter, and an empty list when there are no indices or no Coordinate child.
    /// </summary>
    private List<GameObject> ReadIndexedFaceSet(XmlNode indexedFaceSetNode, GameObject parent, bool usePhysicalMaterialColor, bool useMetallic, Shader shader, int[] edgesCoordIndex = null)
    {
        //获取模型信息
        List<GameObject> gameObjects = new List<GameObject>();
        float[] Coordinate = null;
        float[] TextureCoordinate = null;
        float[] Normal = null;
        float[] Color = null;
        // Indices are read before the children so an empty coordIndex can return at once without
        // scanning the child nodes.
        int[] coordIndex = Tools.IntArrayFromString(Tools.GetAttribute(indexedFaceSetNode, "coordIndex"));
        int[] texCoordIndex = Tools.IntArrayFromString(Tools.GetAttribute(indexedFaceSetNode, "texCoordIndex"));
        if (coordIndex.Length == 0)
        {
            return gameObjects;
        }
        // Later children with the same name overwrite earlier ones, so only the last Coordinate,
        // Normal, TextureCoordinate or Color array is used.
        foreach (XmlNode node in indexedFaceSetNode)
        {
            if (node.Name == "Coordinate")
            {
                Coordinate = Tools.FloatArrayFromString(Tools.GetAttribute(node, "point"));
            }
            if (node.Name == "TextureCoordinate")
            {
                TextureCoordinate = Tools.FloatArrayFromString(Tools.GetAttribute(node, "point"));
            }
            if (node.Name == "Normal")
            {
                Normal = Tools.FloatArrayFromString(Tools.GetAttribute(node, "vector"));
            }
            if (node.Name == "Color")
            {
                Color = Tools.FloatArrayFromString(Tools.GetAttribute(node, "color"));       
            }      
        }

        // Indices with no point array cannot form vertices, so nothing is built.
        if (Coordinate == null)
        {
            return gameObjects;
        }
        //处理模型
        Mesh mesh = null;
        // Vertices are not shared: each triangle corner gets its own vertex, normal, colour and
        // UV, so triangle t uses vertices 3t, 3t+1 and 3t+2.
        List<int> triangles=new List<int>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> texcoords = new List<Vector2>();
        List<Color> colors = new List<Color>();
        Dictionary<int, MeshInfo> meshInfoMap = new Dictionary<int, MeshInfo>();

        // Each face takes four coordIndex entries: three corner indices and one more that is
        // skipped. For example, "0 1 2 -1 2 3 0 -1" gives 8 / 4 = 2 triangles, and leftover
        // entries past a multiple of four are ignored.
        int indexCount = coordIndex.Length / 4;
        for (int i = 0; i < indexCount; ++i)
        {
            int bi = i * 4;
           
            for (int j = 0; j < 3; ++j)
            {
                int index = coordIndex[bi + j];
                int bi3 = index * 3;
                // The Y coordinate is negated, which mirrors the model; the flipped winding below
                // and the negated angles in ReadNode match this mirror.
                vertices.Add(new Vector3(Coordinate[bi3], -Coordinate[bi3 + 1], Coordinate[bi3 + 2]));

                if (Normal != null)
                {
                    int normalIndex = index * 3;
                    // Normals and colours are looked up by the coordinate index, one value per
                    // point, while UVs use texCoordIndex per corner.
                    normals.Add(new Vector3(Normal[normalIndex], -Normal[normalIndex + 1], Normal[normalIndex + 2]));                   
                }
                if(Color != null)
                {
                    int colorIndex = index * 3;
                    // Going from Vector3 to Vector4 sets w to 0, so each stored colour has alpha
                    // 0.
                    colors.Add((Vector4)new Vector3(Color[colorIndex], Color[colorIndex + 1], Color[colorIndex + 2]));
                }
                if (TextureCoordinate != null)
                {
                    // texCoordIndex is read at the same positions as coordIndex, so the two
                    // attributes must line up.
                    index = texCoordIndex[bi + j];
                    int texIndex = index * 2;
                    texcoords.Add(new Vector2(TextureCoordinate[texIndex], TextureCoordinate[texIndex + 1]));
                }
            }
            //通过对索引进行交换，实现翻转
            triangles.Add(i * 3);
            // Mirroring Y reverses the triangles' facing, so corners 1 and 2 are swapped to turn
            // the faces back outward.
            triangles.Add(i * 3 + 2);          
            triangles.Add(i * 3 + 1);
            
        }
        // The mesh is only created when parent has no MeshFilter yet. A 32-bit index format is set
        // because vertex counts grow as three per face.
        var meshFilter = parent.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter=parent.AddComponent<MeshFilter>();         
            mesh = new Mesh();
            //面数大于65535时将索引格式改为32位，防止出现一个子模型出现多个颜色
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            meshFilter.mesh = mesh;
            mesh.SetVertices(vertices);
            gameObjects.Add(parent);
        }
        
        //unity模型是分块的，每一块是一个颜色，切割颜色
        int colorCount = colors.Count;
        // Groups triangles by colour into submeshes. Each triangle's first corner colour picks its
        // group, and the colour list holds three entries per triangle, so i steps by 3. For
        // example, triangles coloured red, red, blue, red give group 0 (red) with triangles 0, 1
        // and 3, and group 1 (blue) with triangle 2.
        if (colors.Count() > 0)
        {
            Color color_First = new Color(0,0,0);
            MeshInfo meshInfo =new MeshInfo();
            int index = 0;
            for (int i = 0; i < colorCount; i = i + 3)
            {
                if (i == 0)
                {
                    // The first triangle always opens group 0, keyed by its first corner colour.
                    color_First = colors[i];
                    meshInfo.color = colors[i];                    
                    meshInfo.subMeshColorsIndex.Add(i);
                    meshInfo.subMeshColorsIndex.Add(i + 1);
                    meshInfo.subMeshColorsIndex.Add(i + 2);
                    meshInfoMap[index] = meshInfo;                   
                }
                else
                {                   
                    // A uniformly coloured triangle whose colour differs from the previous
                    // triangle's first colour is placed in an existing group of that colour, or
                    // else opens a new group with the next key.
                    if (IsSame(colors, i) && color_First != colors[i])//该颜色不存在字典中
                    {
                        int index_same = IsHaveMeshInfo(meshInfoMap, colors[i]);
                        if (index_same != -1)
                        {
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i);
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i + 1);
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i + 2);                            
                        }
                        else
                        {                           
                            // Keys are handed out as 0, 1, 2…, so they stay contiguous; the
                            // submesh loop and IsHaveMeshInfo rely on this when indexing from 0 to
                            // Count-1.
                            index++;
                            meshInfo = new MeshInfo();
                            meshInfo.color = colors[i];                         
                            meshInfo.subMeshColorsIndex.Add(i);
                            meshInfo.subMeshColorsIndex.Add(i + 1);
                            meshInfo.subMeshColorsIndex.Add(i + 2);
                            meshInfoMap[index] = meshInfo;
                        }                       
                    }
                    else//该颜色存在字典中
                    {
                        // Mixed-colour triangles, and triangles repeating the previous colour, go
                        // to the group whose colour matches their first corner, if there is one.
                        int index_same = IsHaveMeshInfo(meshInfoMap, colors[i]);
                        if (index_same != -1)
                        {
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i);
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i + 1);
                            meshInfoMap[index_same].subMeshColorsIndex.Add(i + 2);                          
                        }
                        else
                        {                          
                            // With no matching group, the triangle is added to meshInfo, the group
                            // opened most recently.
                            meshInfo.subMeshColorsIndex.Add(i);
                            meshInfo.subMeshColorsIndex.Add(i + 1);
                            meshInfo.subMeshColorsIndex.Add(i + 2);                          
                        }                       
                    }
                    // Remembers this triangle's first corner colour for the comparison with the
                    // next triangle.
                    color_First = colors[i];
                }
            }           
            // One submesh per colour group, with one material each in the same order.
            mesh.subMeshCount = meshInfoMap.Count;
            Material[] materialsArray = new Material[meshInfoMap.Count];
            int count = meshInfoMap.Count;
            for (int j=0; j< count; j++)
            {
                
                List<int> newTriangles = new List<int>();             
                for (int m = 0; m < meshInfoMap[j].subMeshColorsIndex.Count; m++)
                {
                    // subMeshColorsIndex holds positions in the triangles list, not vertex
                    // numbers, so each group copies the already swapped corner order.
                    newTriangles.Add(triangles[meshInfoMap[j].subMeshColorsIndex[m]]);
                }
                mesh.SetTriangles(newTriangles, j);
                
                //创建材质,给子模型设置颜色,给meshRenderer关联材质数组materialsArray
                materialsArray[j] = new Material(shader);
                // Materials are named after the object with a 1-based suffix, for example "Part_1"
                // and "Part_2".
                materialsArray[j].name = parent.name + "_" + (j + 1).ToString();
                if (usePhysicalMaterialColor)
                {
                    //颜色写入为原材质颜色的改变颜色
                    materialsArray[j].color = rgb_to_srgb(meshInfoMap[j].color);
                }
                else
                {
                    //颜色写入不变颜色
                    materialsArray[j].color = meshInfoMap[j].color;
                }
                if (useMetallic)
                {
                    // color模式下，设置成金属但材质没有，反光不明显
                    materialsArray[j].SetFloat("_Metallic", 0.9f);
                    materialsArray[j].SetFloat("_Glossiness", 0.8f);
                }
                else
                {
                    materialsArray[j].SetFloat("_Metallic", 0.0f);
                    materialsArray[j].SetFloat("_Glossiness", 0.0f);
                }
            }
            // Setting sharedMaterials here gives the renderer more than one material when there
            // are several colours, which makes ReadShape skip its single-material setup.
            var meshRenderer = parent.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = parent.AddComponent<MeshRenderer>();
            }
            meshRenderer.sharedMaterials = materialsArray;         
        }
        else
        {
            //设置三角形，默认为一个块上的三角形是一个颜色
            mesh.SetTriangles(triangles, 0);
        }
        //设置顶点，三角形，法线，纹理坐标
        if (Normal != null)
        {
            // normals, colours and UVs each have exactly one entry per vertex, as the mesh
            // requires.
            mesh.SetNormals(normals);
        }
        if(Color != null)
        {
            mesh.SetColors(colors);
        }
        if (TextureCoordinate != null)
        {
            mesh.SetUVs(0, texcoords);
        }
        //设置边缘线
        if (edgesCoordIndex!=null)
        {
            // Edge indices point into this face set's Coordinate array. The points are used
            // without the Y negation applied to the mesh vertices.
            List<Vector3> pos = new List<Vector3> ();
            for(int i=0; i<edgesCoordIndex.Length; i++)
            {
                if (edgesCoordIndex[i] != -1)
                {
                    pos.Add(new Vector3(Coordinate[edgesCoordIndex[i] * 3], Coordinate[edgesCoordIndex[i] * 3 + 1], Coordinate[edgesCoordIndex[i] * 3 + 2]));
                }
                else
                {
                    // A -1 index marks the end of one polyline, stored as an all-NaN point so
                    // EdgesLines receives the break.
                    pos.Add(new Vector3 (float.NaN, float.NaN, float.NaN));
                }
                
            }
            // parent.gameObject is parent itself, so the edge component sits on the same object as
            // the mesh.
            parent.gameObject.AddComponent<EdgesLines>().pos=pos;
        }
        return gameObjects;
    }
    /// <summary>
    /// Scans keys 0 to Count-1 in order and returns the first group whose colour equals color
    /// exactly (Unity's Color equality), or -1. For example, with groups {0: red, 1: blue}, blue
    /// returns 1 and green returns -1.
    /// </summary>
    private int IsHaveMeshInfo(Dictionary<int, MeshInfo> meshInfoMap, Color color)
    {
        int index = -1;       
        for (int k = 0; k < meshInfoMap.Count; k++)
        {            
            if (meshInfoMap[k].color == color)
            {
                index = k;
                break;
            }
        }
        return index;
    }


    //判断颜色是否相同
    private bool IsSame(List<Color> rgbaList, int i)
    {
        // Reads entries i, i+1 and i+2, so i must be the start of a triangle with all three corner
        // colours present. Returns true only when all three corner colours are equal.
        bool isSame = false;
        Color c1 = rgbaList[i];
        Color c2 = rgbaList[i + 1];
        Color c3 = rgbaList[i + 2];
        if (c1 == c2 && c2 == c3 && c1 == c3)
        {
            isSame = true;
        }
        return isSame;
    }

    /// <summary>
    /// Material values from ReadMaterial, already converted into Unity's terms.
    /// </summary>
    private class MaterialInfo
    {
        public string name;
        /// <summary>
        /// Defaults to white, but ReadMaterial always sets the value.
        /// </summary>
        public Color diffuseColor = Color.white;

        /// <summary>
        /// The square root of the X3D shininess value.
        /// </summary>
        public float smoothness;

        /// <summary>
        /// The length of the specular colour vector, used as Unity's metallic value.
        /// </summary>
        public float metalness;

        /// <summary>
        /// Written to _EmissionColor, and used by ReadEdgesShape as the line colour.
        /// </summary>
        public Color emissiveColor;

        /// <summary>
        /// Read and stored, but not applied to any material in this file.
        /// </summary>
        public float ambientIntensity;
    }

    /// <summary>
    /// A parsed Appearance: its Material or CommonSurfaceShader values and its image texture, if
    /// any.
    /// </summary>
    private class AppearanceInfo
    {
        public MaterialInfo material;

        /// <summary>
        /// Null when there was no ImageTexture or the image could not be found.
        /// </summary>
        public Texture2D texture;
    }

    /// <summary>
    /// Values from an X3D Transform node, converted by ReadTransform.
    /// </summary>
    private class TransformInfo
    {
        public Vector3 translation;

        public Vector3 scale;

        public Quaternion rotation;
    }

    /// <summary>
    /// One colour group produced in ReadIndexedFaceSet.
    /// </summary>
    private class MeshInfo
    {
        public Color color;
        /// <summary>
        /// Positions in the triangles list, always added in runs of three for one triangle.
        /// </summary>
        public List<int> subMeshColorsIndex = new List<int>();       
    }

    /// <summary>
    /// Reads a Material node, or a CommonSurfaceShader node when isCommonSurfaceShader is true,
    /// into a MaterialInfo. Each form uses its own attribute names.
    /// </summary>
    private MaterialInfo ReadMaterial(XmlNode node, bool isCommonSurfaceShader = false)
    {

        float shininess;
        Vector3 specularColor;
        Vector4 diffuseColor;
        Vector3 emissiveColor;
        float ambientIntensity = 1.0f;
        if (isCommonSurfaceShader)
        {
            shininess = Tools.FloatFromAttribute(node, "shininessFactor");
            specularColor = Tools.Vector3FromAttribute(node, "specularFactor");
            diffuseColor = Tools.Vector3FromAttribute(node, "diffuseFactor");
            // Assigning a Vector3 to a Vector4 leaves w at 0, so alpha is set to 1 explicitly.
            diffuseColor.w = 1;
            emissiveColor = Tools.Vector3FromAttribute(node, "emissionColor");
            // Three ambient factors are reduced to one intensity by their length; for example
            // (0.6, 0.8, 0) gives 1.0.
            ambientIntensity = Tools.Vector3FromAttribute(node, "ambientFactor").magnitude;

        }
        else
        {
            shininess = Tools.FloatFromAttribute(node, "shininess");
            specularColor = Tools.Vector3FromAttribute(node, "specularColor");
            // A Material with no diffuseColor attribute falls back to white.
            if (!string.IsNullOrEmpty(Tools.GetAttribute(node, "diffuseColor")))
            {
                diffuseColor = Tools.Vector3FromAttribute(node, "diffuseColor");
            }
            else
            {
                diffuseColor = Vector4.one;
            }
            emissiveColor = Tools.Vector3FromAttribute(node, "emissiveColor");
            ambientIntensity = Tools.FloatFromAttribute(node, "ambientIntensity");
            var transparency = Tools.FloatFromAttribute(node, "transparency");
            // A transparency of 0 means opaque. Any other value gives alpha 1 - transparency, so
            // 0.3 gives alpha 0.7.
            if (transparency == 0)
            {
                diffuseColor.w = 1;
            }
            else
            {
                diffuseColor.w=1 - transparency;
            }
            
        }
        string name=Tools.GetAttribute(node, "id");
        // smoothness takes the square root of shininess, so 0.25 gives 0.5; metalness is the
        // specular vector's length, so (0.3, 0.4, 0) gives 0.5.
        return  new MaterialInfo
        {
            name = name,
            smoothness = Mathf.Sqrt(shininess),
            metalness = specularColor.magnitude,
            diffuseColor = new UnityEngine.Color(diffuseColor[0], diffuseColor[1], diffuseColor[2], diffuseColor[3]),
            emissiveColor = new UnityEngine.Color(emissiveColor[0], emissiveColor[1], emissiveColor[2]),
            ambientIntensity = ambientIntensity
        };
    }

    /// <summary>
    /// Loads an ImageTexture image from disk, or returns null after a warning when the URL is not a
    /// file, is empty, or names no existing file.
    /// </summary>
    private Texture2D ReadImageTexture(XmlNode imageTextureNode, string filepathPrefix)
    {
        string imagePath = Tools.GetAttribute(imageTextureNode, "url");
        string imageFileName;
        try
        {
            // Absolute URIs are parsed here; a relative path makes the constructor throw, which
            // leads to the fallback below.
            Uri url = new Uri(Tools.GetAttribute(imageTextureNode, "url"));
            if (!url.IsFile)
            {
                Debug.LogWarning("ImageTexture URI scheme '" + url.Scheme + "' is not currently supported.");
                return null;
            }
            imageFileName = url.LocalPath;
        }
        catch (Exception ex)
        {
            // When the text is not a URI, it is used directly as a file path, but only if it is
            // not empty.
            Debug.LogWarning("ImageTexture parse failure for '" + imagePath + "' as URI; assuming local file path.");
            if (string.IsNullOrEmpty(imagePath))
            {
                Debug.LogWarning("ImageTexture url is null or empty; texture will not be applied.");
                return null;
            }
            imageFileName = imagePath;
        }
        // Path.Combine returns imageFileName alone when it is already rooted, so absolute file
        // URIs ignore filepathPrefix.
        var tmpPath = Path.Combine(filepathPrefix, imageFileName);
        if (!File.Exists(tmpPath))
        {
            Debug.LogWarning("ImageTexture file path '" + tmpPath + "' not found; texture will not be applied.");
            return null;
        }
        var imageBytes = File.ReadAllBytes(tmpPath);
        // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        var texture = new Texture2D(2, 2);
        texture.LoadImage(imageBytes);
        return texture;
    }

    /// <summary>
    /// Returns a parsed appearance, or a cached one for USE. An appearance with a DEF is stored so
    /// later USE references get the same instance.
    /// </summary>
    private AppearanceInfo ReadAppearance(XmlNode appearanceNode, string filepathPrefix)
    {
        AppearanceInfo appearanceInfo;
        string use = Tools.GetAttribute(appearanceNode, "USE");
        if (string.IsNullOrEmpty(use))
        {
            appearanceInfo = new AppearanceInfo();
            foreach (XmlNode node in appearanceNode.ChildNodes)
            {
                var isCommonSurfaceShader = node.Name == "CommonSurfaceShader";
                if (isCommonSurfaceShader || node.Name == "Material")
                    appearanceInfo.material = ReadMaterial(node, isCommonSurfaceShader);
                else if (node.Name == "ImageTexture")
                    appearanceInfo.texture = ReadImageTexture(node, filepathPrefix);
            }
            var def = Tools.GetAttribute(appearanceNode, "DEF");
            if (!string.IsNullOrEmpty(def))
            {
                // Dictionary.Add throws ArgumentException when the same DEF appears twice in one
                // import.
                AppearanceInfoMap.Add(def, appearanceInfo);
            }
        }
        else
        {
            // A USE that names no earlier DEF throws KeyNotFoundException, so definitions must
            // come before their uses in document order.
            appearanceInfo = AppearanceInfoMap[use];
        }
        return appearanceInfo;
    }

    /// <summary>
    /// Builds the geometry of a Shape with no companion edges under parent, then gives each created
    /// object a renderer and applies the shape's appearance.
    /// </summary>
    private void ReadShape(XmlNode shapeNode, GameObject parent, string filepathPrefix, bool usePhysicalMaterialColor, bool useMetallic, Shader shader)
    {
        List<GameObject> gameObjects = new List<GameObject>();
        AppearanceInfo appearanceInfo = null;

        foreach (XmlNode node in shapeNode.ChildNodes)
        {
            if (node.Name == "Box")
            {
                var gameObject = ReadBox(node, parent);             
                gameObjects.Add(gameObject);
            }
            else if (node.Name == "IndexedFaceSet")
            {
                gameObjects.AddRange(ReadIndexedFaceSet(node, parent, usePhysicalMaterialColor, useMetallic ,shader));                   
            }
            else if (node.Name == "Appearance")
            {
                appearanceInfo = ReadAppearance(node, filepathPrefix);
            }
            
        }

        // Objects built from a Box or IndexedFaceSet get a MeshRenderer here if they do not
        // already have one.
        foreach (var gameObject in gameObjects)
        {
            var renderer = gameObject.GetComponent<MeshRenderer>();
            if (renderer == null)
            {
                renderer = gameObject.AddComponent<MeshRenderer>();
            }
            if (appearanceInfo != null)
            {
                // Renderers that already hold several per-colour materials keep them; only
                // single-material objects get the appearance material.
                if (renderer.sharedMaterials.Length <= 1 && appearanceInfo.material != null)
                {
                    var materialInfo = appearanceInfo.material;
                    // The first shape with a given material name creates and configures the
                    // material; later shapes with that name reuse the cached Material unchanged.
                    if (!MaterialMap.ContainsKey(materialInfo.name))
                    {                      
                        renderer.material = new Material(shader);
                        renderer.sharedMaterial.name = materialInfo.name;
                        if (usePhysicalMaterialColor)
                        {
                            //颜色写入为原材质颜色的改变颜色
                            renderer.sharedMaterial.color = rgb_to_srgb(materialInfo.diffuseColor);
                        }
                        else
                        {
                            //颜色写入不变颜色
                            renderer.sharedMaterial.color = materialInfo.diffuseColor;
                        }
                        

                        if (useMetallic)
                        {
                            renderer.sharedMaterial.SetFloat("_Metallic", materialInfo.metalness);
                            renderer.sharedMaterial.SetFloat("_Glossiness", materialInfo.smoothness);
                        }
                        else
                        {
                            renderer.sharedMaterial.SetFloat("_Metallic", 0.0f); 
                            renderer.sharedMaterial.SetFloat("_Glossiness", 0.0f);
                        }


                        // The emission colour is set on the material as it is, with no emission
                        // keyword enabled here.
                        renderer.sharedMaterial.SetColor("_EmissionColor", materialInfo.emissiveColor);
                        //设置材质为渐变模式，使材质透明
                        if (materialInfo.diffuseColor.a != 1)
                        {
                            SetMaterialRenderingMode(renderer.sharedMaterial, RenderingMode.Transparent);
                        }
                        MaterialMap.Add(materialInfo.name, renderer.sharedMaterial);
                        
                    }
                    else
                    {
                        
                        renderer.sharedMaterial = MaterialMap[materialInfo.name];                       
                    }
                }
                // Textures are applied to every renderer of the shape, whether or not the material
                // came from the cache.
                if (appearanceInfo.texture != null)
                {
                    renderer.material.mainTexture = appearanceInfo.texture;
                }
            }
        }
    }
    /// <summary>
    /// 读取边缘线
    /// </summary>
    /// <param name="edgesShapeNode"></param>
    /// <param name="parent"></param>
    private void ReadEdgesShape(XmlNode edgesShapeNode, GameObject parent)
    {
        // Builds a line-only Shape as an EdgesLines component on parent, using the shape's
        // IndexedLineSet points and colouring the lines with the appearance's emissive colour.
        if (edgesShapeNode != null)
        {
           
            AppearanceInfo appearanceInfo = null;
            int[] coordIndex = null;
            float[] Coordinate = null;

            foreach (XmlNode node in edgesShapeNode.ChildNodes)
            {
                if (node.Name == "IndexedLineSet")
                {
                    coordIndex = Tools.IntArrayFromString(Tools.GetAttribute(node, "coordIndex"));
                    Coordinate = GetEdgesShapeCoordinate(node);
                    
                }
                else if (node.Name == "Appearance")
                {
                    // An empty prefix means a relative texture path is resolved against the
                    // process's working directory.
                    appearanceInfo = ReadAppearance(node, "");
                    string nodeName = Tools.GetAttribute(node, "USE");
                    if (!string.IsNullOrEmpty(nodeName))
                    {
                        // A USE on the appearance renames the line object after the referenced
                        // appearance.
                        parent.name = nodeName;
                    }                    
                }
            }
            // Lines are built only when both the index list and a Coordinate child were found.
            if (coordIndex != null &&Coordinate!= null)
            {
                List<Vector3> pos = new List<Vector3>();
                for (int i = 0; i < coordIndex.Length; i++)
                {
                    if (coordIndex[i] != -1)
                    {
                        // Each index i selects points Coordinate[3i], Coordinate[3i+1] and
                        // Coordinate[3i+2]; for example, index 2 reads entries 6, 7 and 8.
                        pos.Add(new Vector3(Coordinate[coordIndex[i] * 3], Coordinate[coordIndex[i] * 3 + 1], Coordinate[coordIndex[i] * 3 + 2]));
                    }
                    else
                    {
                        pos.Add(new Vector3(float.NaN, float.NaN, float.NaN));
                    }
                }
                var edges = parent.AddComponent<EdgesLines>();
                edges.pos = pos;
                if (appearanceInfo != null)
                {
                    // Needs the appearance to carry a material, since its emissive colour becomes
                    // the line colour.
                    edges.lineColor = appearanceInfo.material.emissiveColor;
                }
                
            }
           
        }
        
    }
    /// <summary>
    /// Returns the point array of the first Coordinate child, or null when there is none.
    /// </summary>
    private float[] GetEdgesShapeCoordinate(XmlNode indexedLineSetNode)
    {
        float[] Coordinate = null;
        if(indexedLineSetNode!= null)
        {
            foreach (XmlNode node in indexedLineSetNode.ChildNodes)
            {
                if (node.Name == "Coordinate")
                {
                    Coordinate = Tools.FloatArrayFromString(Tools.GetAttribute(node, "point"));
                    break;
                }
            }           
        }       
        return Coordinate;
    }

    //设置带线条的模型
    private void ReadShapeAndEdges(XmlNode shapeNode, XmlNode edgesShapeNode, GameObject parent, string filepathPrefix, bool usePhysicalMaterialColor,bool useMetallic, Shader shader)
    {
        // Works like ReadShape, but first reads the edges shape that follows this Shape so the
        // edge indices can be drawn against the face set's own coordinates. Nothing is built when
        // edgesShapeNode is null.
        List<GameObject> gameObjects = new List<GameObject>();
        AppearanceInfo appearanceInfo = null;
        if (edgesShapeNode != null)
        {
           
            //获取边缘线位置，供模型布线使用
            int[] edgesCoordIndex = null;
            foreach (XmlNode node in edgesShapeNode.ChildNodes)
            {
                if (node.Name == "IndexedLineSet")
                {
                    // These indices are later used against the IndexedFaceSet's Coordinate array,
                    // not the line set's own points.
                    edgesCoordIndex = Tools.IntArrayFromString(Tools.GetAttribute(node, "coordIndex"));
                }
                else if (node.Name == "Appearance")
                {
                    // The edges' appearance is used only when the Shape has none of its own,
                    // because the Shape's Appearance, read below, replaces it.
                    appearanceInfo = ReadAppearance(node, "");
                }
            }

            foreach (XmlNode node in shapeNode.ChildNodes)
            {
                if (node.Name == "Box")
                {
                    var gameObject = ReadBox(node, parent);
                    gameObjects.Add(gameObject);
                }
                else if (node.Name == "IndexedFaceSet")
                {
                    gameObjects.AddRange(ReadIndexedFaceSet(node, parent, usePhysicalMaterialColor, useMetallic, shader, edgesCoordIndex));

                }
                else if (node.Name == "Appearance")
                {
                    appearanceInfo = ReadAppearance(node, filepathPrefix);                   
                }

            }

            foreach (var gameObject in gameObjects)
            {
                var renderer = gameObject.GetComponent<MeshRenderer>();
                if (renderer == null)
                {
                    renderer = gameObject.AddComponent<MeshRenderer>();
                }
                if (appearanceInfo != null)
                {
                    if (renderer.sharedMaterials.Length <= 1 && appearanceInfo.material != null)
                    {
                        var materialInfo = appearanceInfo.material;
                        if (!MaterialMap.ContainsKey(materialInfo.name))
                        {                          
                            renderer.material = new Material(shader);
                            renderer.sharedMaterial.name = materialInfo.name;
                            if(usePhysicalMaterialColor)
                            {
                                //颜色写入为原材质颜色的改变颜色
                                renderer.sharedMaterial.color = rgb_to_srgb(materialInfo.diffuseColor);
                            }
                            else
                            {
                                //颜色写入不变颜色
                                renderer.sharedMaterial.color = materialInfo.diffuseColor;
                            }
                           
                            if (useMetallic)
                            {
                                renderer.sharedMaterial.SetFloat("_Metallic", materialInfo.metalness);
                                renderer.sharedMaterial.SetFloat("_Glossiness", materialInfo.smoothness);
                            }
                            else
                            {
                                renderer.sharedMaterial.SetFloat("_Metallic", 0.0f);
                                renderer.sharedMaterial.SetFloat("_Glossiness", 0.0f);
                            }
                           
                           
                            renderer.sharedMaterial.SetColor("_EmissionColor", materialInfo.emissiveColor);
                            //设置材质为渐变模式，使材质透明
                            if (materialInfo.diffuseColor.a != 1)
                            {
                                SetMaterialRenderingMode(renderer.sharedMaterial, RenderingMode.Transparent);
                            }
                            MaterialMap.Add(materialInfo.name, renderer.sharedMaterial);

                        }
                        else
                        {
                            renderer.sharedMaterial = MaterialMap[materialInfo.name];
                        }
                    }
                    if (appearanceInfo.texture != null)
                    {
                        renderer.material.mainTexture = appearanceInfo.texture;
                    }
                }
                
            }
        }

    }

    //设置渲染模式
    public static void SetMaterialRenderingMode(Material material, RenderingMode renderingMode)
    {
        // Sets the blend factors, depth writing, keywords and render queue for one of four blend
        // modes on a material that uses these properties. Only Transparent is requested in this
        // file.
        switch (renderingMode)
        {
            case RenderingMode.Opaque:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // A queue of -1 makes the material use the queue its shader declares.
                material.renderQueue = -1;
                break;
            case RenderingMode.Cutout:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 2450 places cut-out materials in the alpha-test range, after opaque geometry.
                material.renderQueue = 2450;
                break;
            case RenderingMode.Fade:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 3000 is the transparent queue, so these draw after opaque and cut-out objects.
                material.renderQueue = 3000;
                break;
            case RenderingMode.Transparent:
                // One and OneMinusSrcAlpha blend colours that are already multiplied by alpha,
                // which _ALPHAPREMULTIPLY_ON selects in the shader.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }

    /// <summary>
    /// Blend setups understood by SetMaterialRenderingMode.
    /// </summary>
    public enum RenderingMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent
    }
    //色彩空间
    private float rgb_to_srgb(float rgb)//线性空间转sRGB空间
    {
        // The standard linear-to-sRGB curve: values above 0.0031308 use the power curve, so 0.5
        // becomes about 0.735. Smaller values are scaled linearly, so 0.002 becomes 0.02584.
        if (rgb > 0.0031308f)
        {
            return 1.055f * Mathf.Pow(rgb, 1.0f / 2.4f) - 0.055f;
        }
        else
        {
            return 12.92f * rgb;
        }
    }
    private Vector3 rgb_to_srgb(Vector3 rgb)
    {
        return new Vector3(rgb_to_srgb(rgb.x), rgb_to_srgb(rgb.y), rgb_to_srgb(rgb.z));
    }
    private Color rgb_to_srgb(Color rgb)
    {
        // Alpha is not a colour and is kept as it is.
        return new Color(rgb_to_srgb(rgb.r), rgb_to_srgb(rgb.g), rgb_to_srgb(rgb.b), rgb.a);
    }

    /// <summary>
    /// Reads translation, an axis-angle rotation and scale from a Transform node, in X3D's
    /// coordinate convention; ReadNode applies the Y mirror.
    /// </summary>
    private TransformInfo ReadTransform(XmlNode transformNode)
    {
        var t = new TransformInfo();
        t.translation = Tools.Vector3FromAttribute(transformNode, "translation");

        // The four rotation numbers are the axis x, y and z followed by an angle, which is
        // converted with Tools.ToDegrees because AngleAxis takes degrees.
        var rotation_axis = Tools.Vector4FromAttribute(transformNode, "rotation");
        var p = new Vector3(rotation_axis[0], rotation_axis[1], rotation_axis[2]);
        var angle = Tools.ToDegrees(rotation_axis[3]);
        t.rotation = Quaternion.AngleAxis(angle, p);
        t.scale = Tools.Vector3FromAttribute(transformNode, "scale", 1);
       

        return t;
    }

    /// <summary>
    /// Recursively builds the GameObject hierarchy for node under parent. Scene nodes and Groups
    /// inside a Transform create no object of their own, and a USE there copies the children of the
    /// named Transform. Some Groups are flattened into their parent. Every other node gets a child
    /// object, with Transform, Shape and line shapes handled specially.
    /// </summary>
    private void ReadNode(XmlNode node, GameObject parent, string filepathPrefix, bool usePhysicalMaterialColor, bool useMetallic, Shader shader)
    {
        // The Scene node, and Groups directly inside a Transform, add no object of their own;
        // their children are read straight into parent.
        if (node.Name == "Scene" || (node.ParentNode.Name == "Transform" && node.Name == "Group"))
        {
            var nodeName = Tools.GetAttribute(node, "USE");
            // Only Transform objects are registered in DefToObjMap, keyed by id, so a USE here
            // copies the children of an earlier Transform.
            if (nodeName != "" && DefToObjMap.Keys.Contains(nodeName))//根据索引赋值
            {
                var instance_obj = UnityEngine.Object.Instantiate(DefToObjMap[nodeName], parent.transform, false);
                instance_obj.transform.localPosition = Vector3.zero;
                instance_obj.transform.localEulerAngles = Vector3.zero;
                instance_obj.transform.localScale = Vector3.one;
                // Children are moved from last to first because reparenting removes each one from
                // the copy's child list, which shifts the indices of later children.
                for (var i = instance_obj.transform.childCount - 1; i >= 0; i--)//调整父子关系
                {
                    var child = instance_obj.transform.GetChild(i);
                    child.SetParent(parent.transform);
                }

                // Once its children have moved, the empty copy is destroyed, so the reused parts
                // sit directly under parent.
                UnityEngine.Object.DestroyImmediate(instance_obj);

            }

            if (node.HasChildNodes)
            {
                foreach (XmlNode nd in node)
                {
                    ReadNode(nd, parent, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                }
            }
        }
        else
        {
            var parent_def = Tools.GetAttribute(node.ParentNode, "DEF");
            var def = Tools.GetAttribute(node, "DEF");

            // A Group directly under Scene with no DEF is flattened: its children go into parent.
            if (node.ParentNode.Name == "Scene" && node.Name == "Group" && string.IsNullOrEmpty(def))
            {
                if (node.HasChildNodes && node.Name != "Shape")
                {
                    foreach (XmlNode nd in node)
                    {
                        ReadNode(nd, parent, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                    }
                }
            }
            else if (node.ParentNode.Name == "Group" && node.Name == "Group" && !string.IsNullOrEmpty(parent_def) && def.Contains(parent_def))
            {
                // A nested Group whose DEF starts with its parent's DEF and is longer is
                // flattened. For example, parent "A" with child "A_1" is flattened, while child
                // "B_A", or a child named exactly "A", gets its own object named after its DEF.
                var isUsed = false;
                if (def.Length > parent_def.Length && def.Substring(0, parent_def.Length) == parent_def)
                {
                    isUsed = true;
                }
                if (!isUsed)
                {
                    var newGo = new GameObject();
                    newGo.transform.SetParent(parent.transform);
                    newGo.transform.localPosition = Vector3.zero;
                    newGo.transform.localEulerAngles = Vector3.zero;
                    newGo.transform.localScale = Vector3.one;
                    if (node.Name == "Group")
                    {
                        newGo.name = def;
                    }
                    if (node.HasChildNodes && node.Name != "Shape")
                    {
                        foreach (XmlNode nd in node)
                        {
                            ReadNode(nd, newGo, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                        }
                    }
                }
                else
                {
                    if (node.HasChildNodes && node.Name != "Shape")
                    {
                        foreach (XmlNode nd in node)
                        {
                            ReadNode(nd, parent, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                        }
                    }
                }
            }
            else
            {
                // All other nodes get a child object that starts with an identity local transform,
                // including node types this method does not recognise.
                var newGo = new GameObject();
                newGo.transform.SetParent(parent.transform);
                newGo.transform.localPosition = Vector3.zero;
                newGo.transform.localEulerAngles = Vector3.zero;
                newGo.transform.localScale = Vector3.one;

                if (node.Name == "Group")
                {
                    newGo.name = Tools.GetAttribute(node, "DEF");
                }
                else if (node.Name == "Transform")
                {
                    newGo.name = Tools.GetAttribute(node, "id");
                    var ti = ReadTransform(node);
                    // Y is negated to match the mirrored mesh vertices.
                    var pos = new Vector3(ti.translation.x, -ti.translation.y, ti.translation.z);
                    newGo.transform.localPosition = pos;
                    newGo.transform.localRotation = ti.rotation;
                    newGo.transform.localScale = ti.scale;
                    var globalAngle = newGo.transform.localEulerAngles;
                    // Negating the X and Z Euler angles mirrors the rotation across the same plane
                    // as the negated Y axis, so rotated parts stay consistent with their mirrored
                    // geometry.
                    newGo.transform.localEulerAngles = new Vector3(-globalAngle.x, globalAngle.y, -globalAngle.z);
                    // Dictionary.Add throws ArgumentException when two Transforms share an id,
                    // including two with no id.
                    DefToObjMap.Add(newGo.name, newGo);
                }
                else if (node.Name == "Shape")
                {
                    var defCAD = Tools.GetAttribute(node, "DEF");
                    var idCAD = Tools.GetAttribute(node, "id");
                    // A Shape with neither DEF nor id is treated as a standalone edge shape and
                    // drawn as lines only.
                    if (string.IsNullOrEmpty(defCAD) && string.IsNullOrEmpty(idCAD))
                    {
                        //单独的线条
                        lineIndex = lineIndex + 1;
                        newGo.name = "Line_" + lineIndex.ToString();
                        ReadEdgesShape(node, newGo);
                    }
                    else
                    {
                        //模型体
                        if (!string.IsNullOrEmpty(defCAD))
                        {
                            newGo.name = defCAD;
                        }
                        else
                        {
                            newGo.name = idCAD;
                        }
                        // A Shape whose next sibling has the DEF "<DEF>_edges" is built with that
                        // sibling's edges.
                        var edgesShapeNode = FindEdgesShape(node);
                        if (edgesShapeNode != null)
                        {
                            ReadShapeAndEdges(node, edgesShapeNode, newGo, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);

                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(newGo.name))
                            {
                                // Names ending in "_edges" belong to edge shapes already used by
                                // the preceding solid through FindEdgesShape; the extra object
                                // made for them is removed.
                                if (newGo.name.Length < 6 || (newGo.name.Length >= 6 && newGo.name.Substring(newGo.name.Length - 6) != "_edges"))
                                {
                                    ReadShape(node, newGo, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                                }
                                else
                                {
                                    //当存在模型和边缘线均为独立8体时，需要删除单独显示的边缘线
                                    UnityEngine.Object.DestroyImmediate(newGo);
                                }
                            }
                        }
                    }

                }
                // Shape children are never walked here, because ReadShape, ReadEdgesShape or
                // ReadShapeAndEdges have already read them.
                if (node.HasChildNodes && node.Name != "Shape")
                {
                    foreach (XmlNode nd in node)
                    {
                        ReadNode(nd, newGo, filepathPrefix, usePhysicalMaterialColor, useMetallic, shader);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the sibling directly after node when its DEF is node's DEF followed by "_edges", for
    /// example "Part1" and then "Part1_edges"; otherwise it returns null. Only the immediately
    /// following sibling is checked.
    /// </summary>
    private XmlNode FindEdgesShape(XmlNode node)
    {
        string defCAD = Tools.GetAttribute(node, "DEF");
        XmlNode parentNode = node.ParentNode;
        XmlNode shouldBeEdges = null;
        if (parentNode != null)
        {
            int count = parentNode.ChildNodes.Count;
            for (int i = 0; i < count; i++)
            {
                // Siblings are compared by reference to find node's own position in its parent's
                // child list.
                if (parentNode.ChildNodes[i] == node && parentNode.ChildNodes[i + 1] != null)
                {
                    string nextNodeName = Tools.GetAttribute(parentNode.ChildNodes[i + 1], "DEF");
                    if (nextNodeName == defCAD + "_edges")
                    {                       
                        shouldBeEdges = parentNode.ChildNodes[i + 1];
                        break;
                    }
                }                    
            }            
        }
        return shouldBeEdges;
        
    }
    /// <summary>
    /// Parses the X3D text and builds a "Scene" root GameObject with the whole hierarchy under it,
    /// then groups any GD&amp;T children. Returns null for null text.
    /// </summary>
    private GameObject ReadCAD(string cadData, Shader shader, float quality = 7.0f, bool usePhysicalMaterialColor = true, bool useMetallic = false)
    {
        // No text means the conversion failed, and nothing is built.
        if (cadData == null)
        {
            return null;
        }
        // Clears the console each time a scene is built.
        Tools.ClearConsole();
        // Bare ampersands are escaped and the U+0013 control character is removed so the text can
        // load as XML.
        cadData = cadData.Replace("&", "&amp;").Replace("\u0013", "");//替换掉xml中不支持的字符
        var xmlDoc = new XmlDocument();//创建XMLDocument对象
        // With no resolver, the parser does not fetch external DTDs or entities while loading.
        xmlDoc.XmlResolver = null;
        // Malformed text makes LoadXml throw an XmlException, which reaches the caller.
        xmlDoc.LoadXml(cadData);
        // The document must have an X3D root element with a Scene child; otherwise
        // SelectSingleNode returns null and the next call fails.
        var SceneNode = xmlDoc.SelectSingleNode("X3D").SelectSingleNode("Scene");
        GameObject scene = new GameObject("Scene");

        ReadNode(SceneNode, scene, "", usePhysicalMaterialColor, useMetallic, shader);
        // GD&T grouping runs after the whole tree exists, because it moves objects that ReadNode
        // created.
        SetGDTParent(scene);

        return scene;
    }

    /// <summary>
    /// Sorts the children of a direct "GD&amp;T" child of the scene into five category objects by
    /// case-insensitive name matching. Does nothing when there is no such child.
    /// </summary>
    private void SetGDTParent(GameObject scene)
    {
        var gdt = scene.transform.Find("GD&T");
        if (gdt != null)
        {
            // The category names are used as they stand; GDTCreateRootNode reuses an existing
            // child with the same name.
            var Undefined = GDTCreateRootNode(gdt, "Undefinde");
            var Note = GDTCreateRootNode(gdt, "Node");
            var FCF = GDTCreateRootNode(gdt, "Feature Control Frame");
            var Dim = GDTCreateRootNode(gdt, "Dimension");
            var Datum = GDTCreateRootNode(gdt, "Datum");
            // Newly created categories are moved to indices 0–4, so the loop starts at index 5. It
            // runs backwards because each reparent shortens the child list.
            for (int i = gdt.transform.childCount - 1; i >= 5; i--)
            {
                var child = gdt.transform.GetChild(i);
                var childName = child.name.ToLower();
                // Checks run in order and the first match wins. For example, "FCF dimension 2"
                // goes to Dimension, "Datum A" goes to Datum, and "Surface finish" goes to the
                // "Undefinde" category.
                if (childName.Contains("dimension"))
                {
                    child.SetParent(Dim);
                }
                else if (childName.Contains("feature control frame"))
                {
                    child.SetParent(FCF);
                }
                else if (childName.Contains("fcf"))
                {
                    child.SetParent(FCF);
                }
                else if (childName.Contains("note"))
                {
                    child.SetParent(Note);
                }
                else if (childName.Contains("datum"))
                {
                    child.SetParent(Datum);
                }
                else
                {
                    child.SetParent(Undefined);
                }
            }
        }
    }

    /// <summary>
    /// Finds a direct child named rootNodeName, or creates it and makes it the first sibling.
    /// </summary>
    private Transform GDTCreateRootNode(Transform GDT, string rootNodeName)
    {
        var rootNode = GDT.Find(rootNodeName);
        if (rootNode == null)
        {
            var go = new GameObject();
            go.name = rootNodeName;
            go.transform.SetParent(GDT);
            go.transform.SetAsFirstSibling();
            rootNode = go.transform;
        }
        return rootNode;
    }

    /// <summary>
    /// Returns X3D text for cadPath, either converted by the native library or read from a cached
    /// .x3d file. Returns null on empty output or the invalid-STEP message. Runs on worker threads
    /// when called from TaskImport, so it avoids the Unity scene.
    /// </summary>
    private static string GetCADString(string cadPath, CADImporterOption option)
    {
        // Registers the native log callback before any conversion starts.
        ShowLog();//输出Log
        // Swapping the text after the last "." gives the sibling paths, for example "a/part.stp"
        // gives "a/part.x3d" and "a/part.log". A path with no "." makes Substring throw.
        int index = cadPath.LastIndexOf(".");
        string xmlPath = cadPath.Substring(0, index) + ".x3d";
        string strout;
        byte[] bytes;
        // && binds tighter than ||. Conversion runs whenever useCast is true, or when useCast is
        // false and no .x3d exists; the cached file is read only when useCast is false and the
        // file exists.
        if (!File.Exists(xmlPath) && !option.useCast || option.useCast == true)
        {
            // Creation is locked because several TaskImport calls can reach this point at once.
            lock (progressLock)
            {
                if (ProgressLogs == null)
                {
                    ProgressLogs = new List<ProgressLog>();
                }
            }
            string logPath = cadPath.Substring(0, index) + ".log";
            ProgressLog logEntity = new ProgressLog();
            logEntity.count = 3;
            logEntity.currentLog = "Reading a STEP file..";
            // Storing the .log path lets watch_changed and GetProgress find this entry by path.
            logEntity.path = logPath;
            lock (progressLock)
            {
                ProgressLogs.Add(logEntity);
            }
            // The watch directory is everything up to the last "/", so only forward-slash paths
            // give a directory here.
            int dirLength = cadPath.LastIndexOf("/") + 1;
            string dirPath = cadPath.Substring(0, dirLength);
            // Watches *.log files in that directory and its subdirectories while the native
            // conversion runs; each change updates the matching progress entry.
            var watcher = WatcherStart(dirPath, "*.log", true, true);

            // Encoding and decoding as UTF-8 leaves the string the same, except that unpaired
            // surrogates become U+FFFD.
            byte[] pathBytes = Encoding.UTF8.GetBytes(cadPath);
            cadPath = Encoding.UTF8.GetString(pathBytes);
            //转换stp为x3d
            IntPtr p;
            try
            {
                // The last argument asks the native side to save its output file; the quality,
                // edge and GD&T settings come from option.
                p = CADImport(cadPath, option.meshResolution, option.useEdge, option.useGDT, true);
            }
            finally
            {
                // The watcher is disposed even when the native call throws, so no events reach a
                // stale entry after the conversion.
                watcher.Dispose();
            }
            strout = Marshal.PtrToStringAnsi(p);
            if (string.IsNullOrEmpty(strout))
            {
                return null;
            }
            else if (strout == "Not a valid STEP file.")
            {
                Debug.LogWarning(strout);
                return null;
            }
        }
        else
        {
            // A previously saved .x3d file is used without converting again.
            strout = File.ReadAllText(xmlPath);
        }
        bytes = Encoding.UTF8.GetBytes(strout);
        strout = Encoding.UTF8.GetString(bytes);
        // Every "<'" sequence is replaced by "'" before the text is parsed.
        strout = strout.Replace("<'", "'");
        

        return strout;
    }
    /// <summary>
    /// Builds the scene from X3D text on the Unity thread and turns it for the chosen up axis.
    /// Returns null when the text is null.
    /// </summary>
    public static GameObject SetCADScene(string str_out, CADImporterOption option)
    {       
        // A new importer gives each scene empty DEF, appearance and material caches, so names from
        // one import never resolve in another.
        CADImporter importer = new CADImporter();
        GameObject s = importer.ReadCAD(str_out, option.renderShader, option.meshResolution, option.usePhysicalMaterialColor, option.useMetallic); 
        if (s == null)
        {
            return null;
        }
        // For Z_Up the root is turned -90° about X. An up-axis value with no case here leaves the
        // root unrotated.
        switch (option.upAxis)
        {
            case CADImporterOption.UpAxis.Z_Up:
                s.transform.localEulerAngles = new Vector3(-90, 0, 0); break;
            case CADImporterOption.UpAxis.Y_Up:
                s.transform.localEulerAngles = new Vector3(0, 90, 180); break;
            case CADImporterOption.UpAxis.X_Up:
                s.transform.localEulerAngles = new Vector3(0, 0, 90); break;
        }

        return s;
    }
    /// <summary>
    /// Converts and builds synchronously on the calling thread, which must be the Unity main thread
    /// because it creates GameObjects.
    /// </summary>
    public static GameObject Import(string cadPath, CADImporterOption option)
    {
        CheckDll();
        return SetCADScene(GetCADString(cadPath, option), option);
    }
    /// <summary>
    /// Uses default options with the given mesh resolution and the shader of the
    /// "Materials/RenderMat" resource, which must exist under a Resources folder.
    /// </summary>
    public static GameObject Import(string cadPath,int quality=7)
    {
        CheckDll();
        CADImporterOption option = new CADImporterOption();
        option.meshResolution = quality;
        option.renderShader = Resources.Load<Material>("Materials/RenderMat").shader;
        return Import(cadPath, option);
    }
    /// <summary>
    /// Converts in a background task and delivers the built GameObject, or null on failure, to
    /// callback on the calling thread's SynchronizationContext.
    /// </summary>
    public static void TaskImport(string cadPath, CADImporterOption option, Action<GameObject> callback)
    {
        CheckDll();      
        SynchronizationContext MainContext = null;
        // Captured on the calling thread. Unity's main thread provides one; a thread without a
        // context would leave this null and the later Post would fail.
        MainContext = SynchronizationContext.Current;
        Task importTask = new Task(() =>
        {
           
            // A failed read or conversion still calls back, with null.
            string str_out = null;
            // Any exception from the conversion is logged, and str_out stays null, so SetCADScene
            // returns null and the callback still runs.
            try
            {
                str_out = GetCADString(cadPath, option);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // GameObjects may only be created on the main thread, so scene building is posted back
            // instead of running in the task.
            MainContext.Post(delegate (object x) {
                GameObject model = SetCADScene(str_out, option);
                callback(model);
            }, null);
        });
        importTask.Start();

    }
    /// <summary>
    /// Same as the other TaskImport, but with default options and the shader from the
    /// "Materials/RenderMat" resource.
    /// </summary>
    public static void TaskImport(string cadPath, Action<GameObject> callback)
    {
        CheckDll();      
        SynchronizationContext MainContext = null;
        MainContext = SynchronizationContext.Current;
        CADImporterOption option = new CADImporterOption();
        // The resource is loaded here on the calling thread before the task starts.
        option.renderShader = Resources.Load<Material>("Materials/RenderMat").shader;
        Task importTask = new Task(() =>
        {

            string str_out = null;
            try
            {
                str_out = GetCADString(cadPath, option);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            MainContext.Post(delegate (object x) {
                GameObject model = SetCADScene(str_out, option);
                callback(model);
            }, null);
        });
        importTask.Start();

    }

    protected static string GetUnicode(string text)
    {
        string buffer = "";
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] > ' ' && text[i] < 127)
            {
                buffer += text[i];
            }
            else
            {
                buffer += string.Format(@"\u{0:x4}", (int)text[i]);
            }
        }
        return buffer;
    }

    /// <summary>
    /// Logs a warning when the native library file is not at the expected place for the Windows
    /// editor or player. The import continues either way.
    /// </summary>
    private static void CheckDll()
    {
        string tmpDllPath=null;
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
                {
                    tmpDllPath = Application.dataPath + "/CADImport(v2)/Plugins/Windows/x64/CADImportv2.dll";
                    break;
                }
            case RuntimePlatform.WindowsPlayer:
                {
                    tmpDllPath = Application.dataPath + "/Plugins/x86_64/CADImportv2.dll";
                    break;
                }
            // On other platforms the path stays null, File.Exists returns false, and the warning
            // is logged.
            default: break;
        }
        if (!File.Exists(tmpDllPath))
        {
            Debug.LogWarning("Due to audit reasons, the DLL is no longer built into the plugin, you need to download the DLL from \"https://downloads.example/cad-import-v2\" and put it in the \"CADImport(v2)/Plugins/Windows/x64\" directory, if you still have problems with it, please email support@vendor.example!\n因审核原因，dll已经不内置在插件中，需要您从“https://downloads.example/cad-import-v2”下载dll，并放到\"CADImport(v2)/Plugins/Windows/x64\"目录下，如果您还有使用问题的话，请邮件至support@vendor.example!");
        }
    }

    /// <summary>
    /// Returns the progress entry for cadPath, or null when no conversion has started or none
    /// matches. The .log path is derived the same way as in GetCADString, so the spelling of
    /// cadPath must match.
    /// </summary>
    public static ProgressLog GetProgress(string cadPath)
    {
        if (ProgressLogs == null)
        {
            return null;
        }
        int index = cadPath.LastIndexOf(".");
        string logPath = cadPath.Substring(0, index) + ".log";
        lock (progressLock)
        {
            // Find returns the earliest entry, so after a repeat import of the same file the first
            // entry is the one returned.
            return ProgressLogs.Find(x => x.path == logPath);
        }
    }

    #region Watcher
    //初始化文件系统状态监视器实例
    private static FileSystemWatcher WatcherStart(string StrWatcherPath, string FilterType, bool IsEnableRaising, bool IsInclude)
    {


        // Creates a watcher for files matching FilterType under StrWatcherPath, with all four
        // event handlers attached.
        FileSystemWatcher watcher = new FileSystemWatcher();
        // Between BeginInit and EndInit, the settings are applied together and watching starts
        // only at EndInit.
        watcher.BeginInit();
        watcher.Filter = FilterType; ;
        watcher.IncludeSubdirectories = IsInclude;
        watcher.EnableRaisingEvents = IsEnableRaising;
        watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes |//文件和文件夹重命名
                     NotifyFilters.Size |//大小修改侦听
                     NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime |
                     NotifyFilters.Security;
        watcher.Path = StrWatcherPath;
        // Only the Changed handler updates progress; the other three just log the path.
        watcher.Created += watch_created;
        watcher.Changed += watch_changed;
        watcher.Deleted += watch_deleted;
        watcher.Renamed += watch_renamed;
        watcher.EndInit();
        return watcher;
    }
    /// <summary>
    /// 创建时侦听
    /// </summary>
    private static void watch_created(object sender, FileSystemEventArgs e)
    {
        Debug.Log("create:" + e.FullPath);

    }
    /// <summary>
    /// 修改时侦听
    /// </summary>
    private static void watch_changed(object sender, FileSystemEventArgs e)
    {
        // Backslashes are turned into forward slashes so the event path can match paths built from
        // forward-slash input.
        string logPath = e.FullPath.Replace("\\", "/");
        ProgressLog logEntity;
        lock (progressLock)
        {
            logEntity = ProgressLogs.Find(x => x.path == logPath);
        }
        if (logEntity != null)
        {
            // Reads the whole log on each change, and keeps only the last line as the progress
            // text.
            String[] contextArrStr = File.ReadAllLines(logPath);
            if (contextArrStr.Length > 0)
            {
                logEntity.currentLog = contextArrStr[contextArrStr.Length - 1];
            }
        }
    }
    /// <summary>
    /// 删除时侦听
    /// </summary>
    private static void watch_deleted(object sender, FileSystemEventArgs e)
    {
        Debug.Log("del:" + e.FullPath);

    }
    /// <summary>
    /// 文件命名时侦听
    /// </summary>
    private static void watch_renamed(object sender, RenamedEventArgs e)
    {
        Debug.Log("rename:" + e.FullPath);

    }
    #endregion

}
}
