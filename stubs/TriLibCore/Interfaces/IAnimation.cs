// Replacement of the model-loading library TriLib (it can't be had here): an animation of a loaded
// model. The only format read here (OBJ) has none, so nothing implements it.
namespace TriLibCore.Interfaces
{
    public interface IAnimation
    {
        string Name { get; }
    }
}
