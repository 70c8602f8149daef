// Replacement of the model-loading library TriLib (it can't be had here): the options of a load.
// Normals missing from a file are always calculated with the engine's Mesh.RecalculateNormals, and
// materials are always opaque, so neither setting changes what is loaded.
using TriLibCore.General;

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        public bool UseUnityNativeNormalCalculator;
        public AlphaMaterialMode AlphaMaterialMode = AlphaMaterialMode.CutoutAndTransparent;
    }
}
