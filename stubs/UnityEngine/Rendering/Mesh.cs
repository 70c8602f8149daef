// Stand-in of the engine's Mesh (the engine is not available here): data only, nothing is drawn.
// The bounds follow the vertices.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector3[] normalArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        Color[] colorArray = new Color[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };

        /// <summary>
        /// Only stored: more than 65535 vertices are accepted under UInt16 here, while Unity
        /// refuses them.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get; private set; }

        public int vertexCount
        {
            get { return vertexArray.Length; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = (Vector2[])value.Clone(); }
        }

        /// <summary>
        /// Has no setter here, unlike Unity's Mesh, where colors can be assigned directly.
        /// </summary>
        public Color[] colors
        {
            get { return (Color[])colorArray.Clone(); }
        }

        /// <summary>
        /// All submeshes one after another; setting it leaves one submesh.
        /// </summary>
        public int[] triangles
        {
            get { return submeshes.SelectMany(s => s).ToArray(); }
            set { submeshes = new List<int[]> { (int[])value.Clone() }; }
        }

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                while (submeshes.Count < value)
                {
                    submeshes.Add(new int[0]);
                }
                if (submeshes.Count > value)
                {
                    submeshes.RemoveRange(value, submeshes.Count - value);
                }
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])submeshes[submesh].Clone();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normalArray = inNormals.ToArray();
        }

        public void SetColors(List<Color> inColors)
        {
            colorArray = inColors.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // The channel is ignored, so every call replaces the first UV set, while Unity keeps
            // each channel apart.
            uvArray = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // A submesh index at or past subMeshCount grows the mesh here, while Unity refuses
            // such an index.
            if (submesh >= subMeshCount)
            {
                subMeshCount = submesh + 1;
            }
            submeshes[submesh] = triangles.ToArray();
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (var v in vertexArray)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// Each vertex gets the normalized sum of the face normals of the triangles using it.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertexArray.Length];
            int[] all = triangles;
            for (int i = 0; i + 2 < all.Length; i += 3)
            {
                Vector3 a = vertexArray[all[i]], b = vertexArray[all[i + 1]], c = vertexArray[all[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                sums[all[i]] += n;
                sums[all[i + 1]] += n;
                sums[all[i + 2]] += n;
            }
            normalArray = sums.Select(n => n.normalized).ToArray();
        }

        internal Mesh Copy()
        {
            var copy = (Mesh)MemberwiseClone();
            copy.submeshes = submeshes.Select(s => (int[])s.Clone()).ToList();
            copy.name = name + " Instance";
            return copy;
        }

        internal static Mesh Quad()
        {
            var mesh = new Mesh { name = "Quad" };
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// Four vertices for each of the six faces, so each face has its own normals.
        /// </summary>
        internal static Mesh Cube()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (var n in axes)
            {
                Vector3 u = n.x != 0 ? Vector3.forward : Vector3.right;
                Vector3 v = Vector3.Cross(n, u);
                int start = vertices.Count;
                vertices.Add((n - u - v) * 0.5f);
                vertices.Add((n + u - v) * 0.5f);
                vertices.Add((n + u + v) * 0.5f);
                vertices.Add((n - u + v) * 0.5f);
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            var mesh = new Mesh { name = "Cube" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
