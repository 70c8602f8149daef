// Replacement of the model-loading library TriLib (it can't be had here): an animation of a loaded
// model, one clip of a COLLADA file (OBJ has none).
namespace TriLibCore.Interfaces
{
    public interface IAnimation
    {
        string Name { get; }
    }
}
