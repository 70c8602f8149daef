// Replacement of the model-loading library TriLib (it can't be had here): how loaded materials
// treat alpha. This replacement makes opaque materials only, so the setting has no effect.
namespace TriLibCore.General
{
    public enum AlphaMaterialMode
    {
        None,
        Cutout,
        Transparent,
        CutoutAndTransparent
    }
}
