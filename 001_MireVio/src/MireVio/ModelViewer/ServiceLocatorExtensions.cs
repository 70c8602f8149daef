/*
 * Picks, from the locator's systems of type T, the first one that is a Component on a GameObject
 * in the given scene; systems that are not Components are skipped, and null is returned when
 * nothing matches.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MireVio.ModelViewer
{
    public static class ServiceLocatorExtensions
    {
        public static T GetSystemInCurrentScene<T>(this ServiceLocator locator, Scene scene) where T : class, ISystem
        {
            foreach (var sys in locator.GetSystems<T>())
            {
                if (sys is Component component && component.gameObject.scene == scene)
                {
                    return sys;
                }
            }
            return null;
        }
    }
}
