// Replacement of the model-loading library TriLib (it can't be had here): the state of one load,
// handed to every callback. Both members are set on the main thread once the model is built and
// stay null when the load fails.
using UnityEngine;

namespace TriLibCore
{
    public class AssetLoaderContext
    {
        public GameObject RootGameObject { get; internal set; }

        public RootModel RootModel { get; internal set; }
    }
}
