// Replacement of the model-loading library TriLib (it can't be had here): what was read from a
// model file besides its GameObjects. Only the animation list is kept; it is empty for OBJ files.
using System.Collections.Generic;
using TriLibCore.Interfaces;

namespace TriLibCore
{
    public class RootModel
    {
        public IList<IAnimation> AllAnimations { get; } = new List<IAnimation>();
    }
}
