/*
 * Defines the model viewer system: events for when a model load starts, fails or succeeds and for
 * when the active model changes, the active model with its index and MV_AnimationManager, and
 * registration of property change listeners. The load structs carry a file path plus either the
 * exception or the loaded object and its animation names.
 */
using System;
using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Handles loading models and swapping between them in the scene.
    /// </summary>
    public interface IModelViewer : ISystem
    {
        event ModelLoadStartCallback onModelLoadStarted;
        /// <summary>
        /// Failure reuses the start callback type, so handlers get a ModelLoadAttempt whose
        /// exception field can be filled.
        /// </summary>
        event ModelLoadStartCallback onModelLoadFailed;
        event ModelLoadCallback onModelLoaded;
        event Action onActiveModelChanged;

        int ActiveModelIndex { get; }
        GameObject ActiveModel { get; }

        MV_AnimationManager ActiveAnimations { get; }

        bool RegisterPropertyChangeListener(IModelChangeListener listener);
        bool UnregisterPropertyChangeListener(IModelChangeListener listener);
        void InvokePropertyChanged();
    }

    [System.Serializable]
    public struct ModelLoadAttempt
    {
        public string filePath;
        public System.Exception exception;
    }

    [System.Serializable]
    public struct ModelLoadResults
    {
        public string filePath;
        public GameObject gameObject;
        public string[] animationNames;
    }

    public delegate void ModelLoadStartCallback(ModelLoadAttempt model);
    public delegate void ModelLoadCallback(ModelLoadResults model);
}
