// Replacement of the model-loading library TriLib (it can't be had here): the Wavefront OBJ reader.
// It reads positions, texture coordinates, normals, faces and o/g groups into one mesh's worth of
// lists per group, converted from OBJ's right-handed coordinates to the engine's left-handed ones
// (X negated, triangle winding reversed). Materials and vertex colours are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TriLibCore.Obj.Reader
{
    public static class ObjReader
    {
        /// <summary>
        /// The library's setting for "v x y z r g b" colours; the viewer turns it off, and this
        /// reader ignores such colours.
        /// </summary>
        public static bool ParseVertexColors;

        /// <summary>
        /// Reads the file; throws the IO error, or an InvalidDataException naming the line, when it
        /// can't. Runs on any thread: it touches no engine objects.
        /// </summary>
        internal static ObjModel Read(string path)
        {
            string fileName = Path.GetFileName(path);
            var model = new ObjModel { Name = Path.GetFileNameWithoutExtension(path) };
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var group = new GroupBuilder(model.Name);
            int lineNumber = 0;
            foreach (string line in File.ReadLines(path))
            {
                lineNumber++;
                try
                {
                    group = ReadLine(line, model, group, positions, uvs, normals);
                }
                catch (FormatException e)
                {
                    throw new InvalidDataException(fileName + "(" + lineNumber + "): " + e.Message, e);
                }
            }
            group.FinishInto(model);
            return model;
        }

        private static GroupBuilder ReadLine(string line, ObjModel model, GroupBuilder group, List<Vector3> positions,
            List<Vector2> uvs, List<Vector3> normals)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            line = line.Trim();
            if (line.Length == 0)
            {
                return group;
            }
            string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            switch (tokens[0])
            {
                case "v":
                    Require(tokens, 3, "A vertex needs x, y and z.");
                    positions.Add(new Vector3(-Number(tokens[1]), Number(tokens[2]), Number(tokens[3])));
                    break;
                case "vt":
                    Require(tokens, 1, "A texture coordinate needs at least u.");
                    uvs.Add(new Vector2(Number(tokens[1]), tokens.Length > 2 ? Number(tokens[2]) : 0f));
                    break;
                case "vn":
                    Require(tokens, 3, "A normal needs x, y and z.");
                    normals.Add(new Vector3(-Number(tokens[1]), Number(tokens[2]), Number(tokens[3])));
                    break;
                case "f":
                    Require(tokens, 3, "A face needs at least 3 vertices.");
                    var corners = new int[tokens.Length - 1];
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        corners[i - 1] = group.Corner(tokens[i], positions, uvs, normals);
                    }
                    // Fanned from the first corner, each triangle reversed for the handedness change.
                    for (int i = 1; i + 1 < corners.Length; i++)
                    {
                        group.Triangles.Add(corners[0]);
                        group.Triangles.Add(corners[i + 1]);
                        group.Triangles.Add(corners[i]);
                    }
                    break;
                case "o":
                case "g":
                {
                    group.FinishInto(model);
                    string name = line.Substring(tokens[0].Length).Trim();
                    group = new GroupBuilder(name.Length > 0 ? name : model.Name);
                    break;
                }
                default:
                    // mtllib, usemtl, s and the elements this reader doesn't support (l, p, curves).
                    break;
            }
            return group;
        }

        private static void Require(string[] tokens, int count, string message)
        {
            if (tokens.Length - 1 < count)
            {
                throw new FormatException(message);
            }
        }

        private static float Number(string token)
        {
            if (!float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                throw new FormatException("'" + token + "' is not a number.");
            }
            return value;
        }

        /// <summary>
        /// A 1-based index, or a negative one counting back from the last element read so far, as a
        /// 0-based index into a list of count elements.
        /// </summary>
        private static int Index(string token, int count, string kind)
        {
            if (!int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int index))
            {
                throw new FormatException("'" + token + "' is not a " + kind + " index.");
            }
            int resolved = index > 0 ? index - 1 : count + index;
            if (index == 0 || resolved < 0 || resolved >= count)
            {
                throw new FormatException("The " + kind + " index " + index + " refers to no " + kind + " (" + count + " read so far).");
            }
            return resolved;
        }

        private sealed class GroupBuilder
        {
            private readonly string name;
            private readonly Dictionary<(int, int, int), int> shared = new Dictionary<(int, int, int), int>();
            private readonly List<Vector3> vertices = new List<Vector3>();
            private readonly List<Vector2> uvs = new List<Vector2>();
            private readonly List<Vector3> normals = new List<Vector3>();
            private bool anyUV;
            private bool allNormals = true;

            public readonly List<int> Triangles = new List<int>();

            public GroupBuilder(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// The mesh vertex of one face corner ("v", "v/vt", "v//vn" or "v/vt/vn"); corners with
            /// the same three indices share one vertex.
            /// </summary>
            public int Corner(string token, List<Vector3> positions, List<Vector2> uvList, List<Vector3> normalList)
            {
                string[] parts = token.Split('/');
                if (parts.Length > 3 || parts[0].Length == 0)
                {
                    throw new FormatException("'" + token + "' is not a face vertex.");
                }
                int v = Index(parts[0], positions.Count, "vertex");
                int vt = parts.Length > 1 && parts[1].Length > 0 ? Index(parts[1], uvList.Count, "texture coordinate") : -1;
                int vn = parts.Length > 2 && parts[2].Length > 0 ? Index(parts[2], normalList.Count, "normal") : -1;
                if (shared.TryGetValue((v, vt, vn), out int existing))
                {
                    return existing;
                }
                int vertex = vertices.Count;
                shared.Add((v, vt, vn), vertex);
                vertices.Add(positions[v]);
                uvs.Add(vt >= 0 ? uvList[vt] : Vector2.zero);
                normals.Add(vn >= 0 ? normalList[vn] : Vector3.zero);
                anyUV |= vt >= 0;
                allNormals &= vn >= 0;
                return vertex;
            }

            /// <summary>
            /// Adds the group to the model unless it has no faces.
            /// </summary>
            public void FinishInto(ObjModel model)
            {
                if (Triangles.Count == 0)
                {
                    return;
                }
                model.Groups.Add(new ObjGroup
                {
                    Name = name,
                    Vertices = vertices,
                    Triangles = Triangles,
                    UVs = anyUV ? uvs : null,
                    Normals = allNormals ? normals : null
                });
            }
        }
    }

    /// <summary>
    /// What an OBJ file holds: its name (the file name without extension) and its groups with faces.
    /// </summary>
    internal sealed class ObjModel
    {
        public string Name;
        public readonly List<ObjGroup> Groups = new List<ObjGroup>();
    }

    /// <summary>
    /// One o/g group as mesh lists, already in the engine's coordinates. UVs and Normals are null
    /// when the file gives none for the group (normals: when any corner lacks one).
    /// </summary>
    internal sealed class ObjGroup
    {
        public string Name;
        public List<Vector3> Vertices;
        public List<int> Triangles;
        public List<Vector2> UVs;
        public List<Vector3> Normals;
    }
}
