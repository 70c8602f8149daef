// Replacement of the model-loading library TriLib (it can't be had here): loads a model file into
// GameObjects. Only Wavefront OBJ is read (see ObjReader); any other format ends in the error
// callback. The file is read on a worker thread; the GameObjects are built, and the callbacks
// called, on the thread that started the load, through its SynchronizationContext.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TriLibCore.Interfaces;
using TriLibCore.Obj.Reader;
using UnityEngine;
using Object = UnityEngine.Object;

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
        /// Starts loading the file and returns at once. On the calling thread, later: after the
        /// model is built, onProgress(context, 1), onLoad, then onMaterialsLoad; or, when the format
        /// is not OBJ or the file can't be read, onError alone, with nothing built. The root object
        /// is named after the file and parented under wrapperGameObject when one is given.
        /// Exceptions thrown by the callbacks are not caught. Without a SynchronizationContext on
        /// the calling thread, everything happens before this returns.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext();
            // Read here, not on the worker, so a later change of the static setting can't race.
            bool parseVertexColors = ObjReader.ParseVertexColors;
            SynchronizationContext mainThread = SynchronizationContext.Current;

            Action work = () =>
            {
                ObjModel model = null;
                Exception error = null;
                try
                {
                    model = Read(path, parseVertexColors);
                }
                catch (Exception e)
                {
                    error = e;
                }
                SendOrPostCallback finish = _ => Finish(context, model, error, wrapperGameObject, onLoad, onMaterialsLoad, onProgress, onError);
                if (mainThread == null)
                {
                    finish(null);
                }
                else
                {
                    mainThread.Post(finish, null);
                }
            };

            if (mainThread == null)
            {
                work();
            }
            else
            {
                Task.Run(work);
            }
            return context;
        }

        private static ObjModel Read(string path, bool parseVertexColors)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("No model file path was given.", nameof(path));
            }
            string extension = Path.GetExtension(path);
            if (!string.Equals(extension, ".obj", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The file format '" + extension + "' is not supported by this model loader.");
            }
            return ObjReader.Read(path, parseVertexColors);
        }

        private static void Finish(AssetLoaderContext context, ObjModel model, Exception error, GameObject wrapperGameObject,
            Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError)
        {
            if (error == null)
            {
                try
                {
                    Build(context, model, wrapperGameObject);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            if (error != null)
            {
                var contextualized = new ContextualizedError(error);
                if (onError != null)
                {
                    onError(contextualized);
                }
                else
                {
                    Debug.LogError(error.Message);
                }
                return;
            }
            onProgress?.Invoke(context, 1f);
            onLoad?.Invoke(context);
            onMaterialsLoad?.Invoke(context);
        }

        private static void Build(AssetLoaderContext context, ObjModel model, GameObject wrapperGameObject)
        {
            var root = new GameObject(model.Name);
            try
            {
                if (wrapperGameObject != null)
                {
                    root.transform.SetParent(wrapperGameObject.transform, false);
                }
                foreach (ObjGroup group in model.Groups)
                {
                    var part = new GameObject(group.Name);
                    part.transform.SetParent(root.transform, false);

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
                    if (group.Colors != null)
                    {
                        mesh.SetColors(group.Colors);
                    }
                    mesh.RecalculateBounds();

                    part.AddComponent<MeshFilter>().sharedMesh = mesh;
                    var material = new Material(Shader.Find("Standard"));
                    material.name = group.Name;
                    part.AddComponent<MeshRenderer>().sharedMaterial = material;
                }
            }
            catch
            {
                // Nothing half-built is left in the scene.
                Object.Destroy(root);
                throw;
            }
            context.RootGameObject = root;
            context.RootModel = new RootModel();
        }
    }
}
