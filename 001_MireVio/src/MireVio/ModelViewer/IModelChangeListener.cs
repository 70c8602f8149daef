using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Implement this interface to receive callbacks whenever the model
    /// settings are updated.
    /// To register a listener, use <code>IModelViewer.RegisterPropertyChangeListener(IModelChangeListener)</code>
    /// </summary>
    public interface IModelChangeListener
    {
        /// <summary>
        /// Defines the order this listener should be called in when the model
        /// settings are updated. Higher numbers will be called later in the
        /// sequence.
        /// </summary>
        int ModelPropertyChangeOrder { get; }

        /// <summary>
        /// Called when a model was loaded into the scene. 
        /// </summary>
        /// <param name="model"></param>
        void OnModelPropertiesChanged(GameObject model);
    }
}
