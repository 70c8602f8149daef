using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// This interface is used to prepare models after they get loaded
    /// into the scene.
    /// </summary>
    public interface ISceneSetupSystem : ISystem
    {
        /// <summary>
        /// Set up the model once it has been loaded into the scene, before
        /// its Awake() and OnEnable() methods are called.
        /// This method should be called right after loading a model and before
        /// calling OnLoad to ensure the most up-to-date import settings are applied.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="animationNames"></param>
        /// <param name="context"></param>
        void SetupModelInScene(GameObject model, string[] animationNames, ModelLoadContext context);
    }
}
