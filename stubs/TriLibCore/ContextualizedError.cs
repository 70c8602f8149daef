// Replacement of the model-loading library TriLib (it can't be had here): the error handed to the
// error callback of AssetLoader.LoadModelFromFile, wrapping the exception that made the load fail.
using System;
using TriLibCore.Interfaces;

namespace TriLibCore
{
    public class ContextualizedError : IContextualizedError
    {
        private readonly Exception innerException;

        public ContextualizedError(Exception innerException)
        {
            this.innerException = innerException;
        }

        public Exception GetInnerException()
        {
            return innerException;
        }
    }
}
