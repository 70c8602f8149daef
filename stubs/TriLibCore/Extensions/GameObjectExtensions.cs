// Replacement of the model-loading library TriLib (it can't be had here): the world-space bounds of
// a loaded model.
using UnityEngine;

namespace TriLibCore.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The world bounds of every active Renderer in the object and below it; a zero-size box at
        /// the object's position when there is none.
        /// </summary>
        public static Bounds CalculateBounds(this GameObject gameObject)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return new Bounds(gameObject.transform.position, Vector3.zero);
            }
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            return bounds;
        }
    }
}
