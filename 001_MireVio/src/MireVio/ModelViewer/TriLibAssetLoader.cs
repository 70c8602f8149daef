/*
 * Loads a model file through TriLib and turns its callbacks into a Task. The options created here
 * switch off alpha materials and use Unity's normal calculation. TaskCompletionSource links the
 * loader's callbacks to the returned task: a finished load completes it with the root GameObject
 * and its animation names, and an error faults it with the inner exception.
 */
using System.Threading.Tasks;
using TriLibCore;
using TriLibCore.Interfaces;
using TriLibCore.Obj.Reader;
using TriLibCore.General;
using System.Linq;
namespace MireVio.ModelViewer
{
    public class TriLibAssetLoader : UnityEngine.MonoBehaviour, IModelAssetLoader
    {
        /// <summary>
        /// Extensions keep their leading dot, which matches what
        /// ModelFileLoaderExtensions.SupportsFileExtension and GetOSFileFilterArray expect.
        /// </summary>
        public string[] SupportedFileExtensions { get => supportedFileExtensions; }
        private string[] supportedFileExtensions = new string[] {
            ".fbx",
            ".obj",
            ".stl",
            ".ply",
            ".3mf",
            ".dae",
            ".zip"
        };
        public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context)
        {
            var loaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
            loaderOptions.UseUnityNativeNormalCalculator = true;
            
            loaderOptions.AlphaMaterialMode = AlphaMaterialMode.None;
            // ParseVertexColors is set through the type name, so this static setting also applies
            // to any other OBJ load in the process.
            ObjReader.ParseVertexColors = false;
            var tcs = new TaskCompletionSource<ModelLoadResults>();
            // The first callback does nothing, so the task completes in the second callback;
            // TrySetResult and TrySetException let only the first outcome count.
            AssetLoader.LoadModelFromFile(filePath, (triLibCtx) => { }, (triLibCtx) =>
            {
                // When the root model reports no animations, animationNames stays null rather than
                // becoming an empty array.
                var animations = triLibCtx.RootModel.AllAnimations;
                tcs.TrySetResult(new ModelLoadResults()
                {
                    gameObject = triLibCtx.RootGameObject,
                    animationNames = animations?.Select(a => a.Name).ToArray()
                });
            },
            delegate(AssetLoaderContext triLibCtx, float progress) { },
            (error) => tcs.TrySetException(error.GetInnerException()),
            null,
            loaderOptions);
            return tcs.Task;
        }
    }
}
