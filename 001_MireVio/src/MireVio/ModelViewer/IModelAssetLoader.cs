using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Implement this interface to add a new method for loading models into the scene.
    /// </summary>
    public interface IModelAssetLoader : ISystem
    {
        /// <summary>
        /// File extensions this loader accepts, used to choose a loader for a given file path.
        /// </summary>
        string[] SupportedFileExtensions { get; }

        /// <summary>
        /// Load a model from the file path and return it as a GameObject to be parented under the root.
        /// If successful, at least gameObject must not be null. If the loader supports animations,
        /// animationNames must contain all names of animations labeled on the import and should also not be null.
        /// If the loader was unable to load the model, it may return null or throw a new FileLoadException containing the error.
        /// Instantiate the model as a child to this transform. 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="context"></param>
        Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context);
    }
}
