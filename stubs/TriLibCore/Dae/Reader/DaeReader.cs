// Replacement of the model-loading library TriLib (it can't be had here): the COLLADA 1.4 reader.
// It reads the first visual scene's nodes (name, nested nodes, translate, rotate, scale, the triangle
// mesh of an instance_geometry), the translate channels of library_animations, and the clips of
// library_animation_clips; anything else in the file is ignored. Coordinates are converted to the
// engine's as the OBJ reader does (X negated, triangle winding reversed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TriLibCore.Interfaces;
using TriLibCore.Obj.Reader;
using UnityEngine;

namespace TriLibCore.Dae.Reader
{
    internal static class DaeReader
    {
        /// <summary>
        /// Reads the file; throws the IO or XML error, or an InvalidDataException when it is not
        /// COLLADA. Runs on any thread: it touches no engine objects.
        /// </summary>
        internal static DaeModel Read(string path)
        {
            XElement root = XDocument.Load(path).Root;
            foreach (XElement element in root.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
            }
            if (root.Name != "COLLADA")
            {
                throw new InvalidDataException(Path.GetFileName(path) + " is not a COLLADA file.");
            }
            var ids = root.Descendants().Where(e => e.Attribute("id") != null).GroupBy(e => (string)e.Attribute("id")).ToDictionary(g => g.Key, g => g.First());
            var model = new DaeModel { Name = Path.GetFileNameWithoutExtension(path) };
            XElement scene = root.Descendants("visual_scene").FirstOrDefault();
            if (scene != null)
            {
                model.Nodes.AddRange(scene.Elements("node").Select(node => ReadNode(node, ids)));
            }
            // Channels are read only where they target a node's translate ("<node id>/<its sid>").
            var translates = new HashSet<string>(root.Descendants("translate").Select(t => (string)t.Parent.Attribute("id") + "/" + (string)t.Attribute("sid")));
            foreach (XElement clip in root.Descendants("animation_clip"))
            {
                float start = (float?)clip.Attribute("start") ?? 0f;
                var channels = new List<DaeChannel>();
                foreach (XElement instance in clip.Elements("instance_animation"))
                {
                    channels.AddRange(Find(ids, (string)instance.Attribute("url")).Descendants("channel")
                        .Where(channel => translates.Contains((string)channel.Attribute("target"))).Select(channel => ReadChannel(channel, ids, start)));
                }
                model.Clips.Add(new DaeClip { Name = (string)clip.Attribute("name") ?? (string)clip.Attribute("id"), Channels = channels });
            }
            return model;
        }

        /// <summary>
        /// Builds the read nodes under the root, and the clips as legacy clips on an Animation at the
        /// root, listed in the RootModel in file order.
        /// </summary>
        internal static void Build(GameObject root, DaeModel model, RootModel rootModel)
        {
            var paths = new Dictionary<string, string>();
            foreach (DaeNode node in model.Nodes)
            {
                BuildNode(node, root.transform, "", paths);
            }
            if (model.Clips.Count > 0)
            {
                var animation = root.AddComponent<UnityEngine.Animation>();
                foreach (DaeClip read in model.Clips)
                {
                    var clip = new AnimationClip { name = read.Name };
                    foreach (DaeChannel channel in read.Channels.Where(c => paths.ContainsKey(c.NodeId)))
                    {
                        for (int axis = 0; axis < 3; axis++)
                        {
                            clip.SetCurve(paths[channel.NodeId], typeof(Transform), "localPosition." + "xyz"[axis], LinearCurve(channel, axis));
                        }
                    }
                    animation.AddClip(clip, read.Name);
                    rootModel.AllAnimations.Add(new DaeAnimation(read.Name));
                }
            }
        }

        private static void BuildNode(DaeNode node, Transform parent, string parentPath, Dictionary<string, string> paths)
        {
            var gameObject = new GameObject(node.Name);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = node.Position;
            gameObject.transform.localRotation = node.Rotation;
            gameObject.transform.localScale = node.Scale;
            string path = parentPath + node.Name;
            if (node.Id != null)
            {
                paths[node.Id] = path;
            }
            if (node.Mesh != null)
            {
                AssetLoader.AddMesh(gameObject, node.Mesh);
            }
            foreach (DaeNode child in node.Children)
            {
                BuildNode(child, gameObject.transform, path + "/", paths);
            }
        }

        /// <summary>
        /// One axis of a channel's values, linear between the keys.
        /// </summary>
        private static AnimationCurve LinearCurve(DaeChannel channel, int axis)
        {
            var keys = new Keyframe[channel.Times.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                float inSlope = i > 0 ? Slope(channel, axis, i - 1) : 0f;
                float outSlope = i + 1 < keys.Length ? Slope(channel, axis, i) : 0f;
                keys[i] = new Keyframe(channel.Times[i], channel.Values[i][axis], inSlope, outSlope);
            }
            return new AnimationCurve(keys);
        }

        private static float Slope(DaeChannel channel, int axis, int i)
        {
            return (channel.Values[i + 1][axis] - channel.Values[i][axis]) / (channel.Times[i + 1] - channel.Times[i]);
        }

        private static DaeNode ReadNode(XElement element, Dictionary<string, XElement> ids)
        {
            var node = new DaeNode
            {
                Id = (string)element.Attribute("id"),
                Name = (string)element.Attribute("name") ?? (string)element.Attribute("id") ?? "node"
            };
            foreach (XElement transform in element.Elements())
            {
                switch (transform.Name.LocalName)
                {
                    case "translate":
                        node.Position += Mirrored(Numbers(transform), 0);
                        break;
                    case "rotate":
                        // The mirrored rotation: the same angle about the axis mirrored and negated.
                        float[] rotate = Numbers(transform);
                        node.Rotation *= Quaternion.AngleAxis(rotate[3], new Vector3(rotate[0], -rotate[1], -rotate[2]));
                        break;
                    case "scale":
                        float[] scale = Numbers(transform);
                        node.Scale = Vector3.Scale(node.Scale, new Vector3(scale[0], scale[1], scale[2]));
                        break;
                    case "instance_geometry":
                        node.Mesh ??= ReadMesh(Find(ids, (string)transform.Attribute("url")), ids);
                        break;
                    case "node":
                        node.Children.Add(ReadNode(transform, ids));
                        break;
                }
            }
            return node;
        }

        /// <summary>
        /// The triangles of a geometry's mesh, with the positions that its vertices name; null when
        /// it has none.
        /// </summary>
        private static ObjGroup ReadMesh(XElement geometry, Dictionary<string, XElement> ids)
        {
            XElement mesh = geometry.Element("mesh");
            XElement vertices = mesh?.Element("vertices");
            if (vertices == null)
            {
                return null;
            }
            float[] positions = InputValues(vertices, "POSITION", ids);
            var group = new ObjGroup
            {
                Name = (string)geometry.Attribute("name") ?? (string)geometry.Attribute("id"),
                Vertices = new List<Vector3>(),
                Triangles = new List<int>()
            };
            for (int i = 0; i + 2 < positions.Length; i += 3)
            {
                group.Vertices.Add(Mirrored(positions, i));
            }
            foreach (XElement triangles in mesh.Elements("triangles"))
            {
                var inputs = triangles.Elements("input").ToList();
                int stride = inputs.Max(i => (int?)i.Attribute("offset") ?? 0) + 1;
                int offset = inputs.Where(i => (string)i.Attribute("semantic") == "VERTEX").Select(i => (int?)i.Attribute("offset") ?? 0).First();
                float[] indices = Numbers(triangles.Element("p"));
                // Each triangle reversed for the handedness change.
                for (int corner = 0; corner + 3 * stride <= indices.Length; corner += 3 * stride)
                {
                    group.Triangles.Add((int)indices[corner + offset]);
                    group.Triangles.Add((int)indices[corner + 2 * stride + offset]);
                    group.Triangles.Add((int)indices[corner + stride + offset]);
                }
            }
            return group.Triangles.Count > 0 ? group : null;
        }

        /// <summary>
        /// A channel that targets a node's translate: its sampler's INPUT times, less the clip's
        /// start, and OUTPUT values, three a key.
        /// </summary>
        private static DaeChannel ReadChannel(XElement channel, Dictionary<string, XElement> ids, float start)
        {
            XElement sampler = Find(ids, (string)channel.Attribute("source"));
            float[] times = InputValues(sampler, "INPUT", ids);
            float[] values = InputValues(sampler, "OUTPUT", ids);
            return new DaeChannel
            {
                NodeId = ((string)channel.Attribute("target")).Split('/')[0],
                Times = times.Select(t => t - start).ToArray(),
                Values = Enumerable.Range(0, times.Length).Select(i => Mirrored(values, 3 * i)).ToArray()
            };
        }

        /// <summary>
        /// The numbers of the source that the element's input of that semantic names.
        /// </summary>
        private static float[] InputValues(XElement element, string semantic, Dictionary<string, XElement> ids)
        {
            XElement input = element.Elements("input").First(i => (string)i.Attribute("semantic") == semantic);
            return Numbers(Find(ids, (string)input.Attribute("source")).Element("float_array"));
        }

        private static XElement Find(Dictionary<string, XElement> ids, string url)
        {
            if (url == null || !ids.TryGetValue(url.TrimStart('#'), out XElement element))
            {
                throw new InvalidDataException("'" + url + "' refers to no element of the file.");
            }
            return element;
        }

        /// <summary>
        /// The three values at the index as a point in the engine's coordinates.
        /// </summary>
        private static Vector3 Mirrored(float[] values, int index)
        {
            return new Vector3(-values[index], values[index + 1], values[index + 2]);
        }

        private static float[] Numbers(XElement element)
        {
            return element.Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(token => float.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    /// <summary>
    /// What a COLLADA file holds: its name (the file name without extension), the nodes of its
    /// visual scene and its clips.
    /// </summary>
    internal sealed class DaeModel
    {
        public string Name;
        public readonly List<DaeNode> Nodes = new List<DaeNode>();
        public readonly List<DaeClip> Clips = new List<DaeClip>();
    }

    /// <summary>
    /// One node, already in the engine's coordinates; Mesh is null when it has none.
    /// </summary>
    internal sealed class DaeNode
    {
        public string Id;
        public string Name;
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Scale = Vector3.one;
        public ObjGroup Mesh;
        public readonly List<DaeNode> Children = new List<DaeNode>();
    }

    internal sealed class DaeClip
    {
        public string Name;
        public List<DaeChannel> Channels;
    }

    /// <summary>
    /// The keys of one node's translation.
    /// </summary>
    internal sealed class DaeChannel
    {
        public string NodeId;
        public float[] Times;
        public Vector3[] Values;
    }

    /// <summary>
    /// A clip of a loaded model, as RootModel.AllAnimations lists it.
    /// </summary>
    internal sealed class DaeAnimation : IAnimation
    {
        public DaeAnimation(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
