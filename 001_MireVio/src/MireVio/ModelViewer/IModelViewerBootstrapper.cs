/*
 * Declares one Bootstrap method that is handed a ServiceLocator instance.
 */
using UnityEngine;

namespace MireVio.ModelViewer
{
    public interface IModelViewerBootstrapper
    {
        void Bootstrap(ServiceLocator locator);
    }
}
