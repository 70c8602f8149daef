// Replacement of the model-loading library TriLib (it can't be had here): the error a failed load
// hands to the error callback.
using System;

namespace TriLibCore.Interfaces
{
    public interface IContextualizedError
    {
        /// <summary>
        /// The exception that made the load fail.
        /// </summary>
        Exception GetInnerException();
    }
}
