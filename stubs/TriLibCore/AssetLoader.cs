// Replacement of the model-loading library TriLib (it can't be had here): loads a model file into
// GameObjects. Only Wavefront OBJ (see ObjReader) and COLLADA (see DaeReader) are read; any other
// format ends in the error callback. The file is read on a worker thread; the GameObjects are built, and the callbacks
// called, on the thread that started the load, through its SynchronizationContext.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TriLibCore.Dae.Reader;
using TriLibCore.Interfaces;
using TriLibCore.Obj.Reader;
using UnityEngine;

namespace TriLibCore
{
    public static class AssetLoader
    {
        /// <summary>
        /// New options with the default settings. Both arguments are accepted for the callers' sake
        /// and change nothing here: no assets are generated and no warning is given.
        /// </summary>
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false)
        {
            return new AssetLoaderOptions();
        }

        /// <summary>
        /// Starts loading the file and returns at once. Later, on the calling thread (through its
        /// SynchronizationContext): after the model is built, onProgress(context, 1), onLoad, then
        /// onMaterialsLoad; or, when the format is not OBJ or COLLADA or the file can't be read, onError alone,
        /// with nothing built. The root object is named after the file and parented under
        /// wrapperGameObject when one is given.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext();
            SynchronizationContext mainThread = SynchronizationContext.Current;
            Task.Run(() =>
            {
                ObjModel model = null;
                DaeModel daeModel = null;
                Exception error = null;
                try
                {
                    string extension = Path.GetExtension(path);
                    if (string.Equals(extension, ".dae", StringComparison.OrdinalIgnoreCase))
                    {
                        daeModel = DaeReader.Read(path);
                    }
                    else if (!string.Equals(extension, ".obj", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new NotSupportedException("The file format '" + extension + "' is not supported by this model loader.");
                    }
                    else
                    {
                        model = ObjReader.Read(path);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                mainThread.Post(_ =>
                {
                    if (error != null)
                    {
                        onError?.Invoke(new ContextualizedError(error));
                        return;
                    }
                    var root = new GameObject(daeModel != null ? daeModel.Name : model.Name);
                    if (wrapperGameObject != null)
                    {
                        root.transform.SetParent(wrapperGameObject.transform, false);
                    }
                    context.RootModel = new RootModel();
                    if (daeModel != null)
                    {
                        DaeReader.Build(root, daeModel, context.RootModel);
                    }
                    else
                    {
                        Build(root, model);
                    }
                    context.RootGameObject = root;
                    onProgress?.Invoke(context, 1f);
                    onLoad?.Invoke(context);
                    onMaterialsLoad?.Invoke(context);
                }, null);
            });
            return context;
        }

        private static void Build(GameObject root, ObjModel model)
        {
            foreach (ObjGroup group in model.Groups)
            {
                var part = new GameObject(group.Name);
                part.transform.SetParent(root.transform, false);
                AddMesh(part, group);
            }
        }

        /// <summary>
        /// The group's mesh on the object, with a MeshRenderer and a default material.
        /// </summary>
        internal static void AddMesh(GameObject part, ObjGroup group)
        {
            var mesh = new Mesh();
            mesh.name = group.Name;
            mesh.SetVertices(group.Vertices);
            mesh.SetTriangles(group.Triangles, 0);
            if (group.UVs != null)
            {
                mesh.SetUVs(0, group.UVs);
            }
            if (group.Normals != null)
            {
                mesh.SetNormals(group.Normals);
            }
            else
            {
                mesh.RecalculateNormals();
            }

            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            var material = new Material(Shader.Find("Standard"));
            material.name = group.Name;
            part.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
