/*
 * Sets one layer on a GameObject and, through recursion, on every descendant.
 */
using UnityEngine;

namespace MireVio.ModelViewer
{
    public static class GameObjectExtensions
    {
        public static void SetLayersRecursively(this GameObject root, int value)
        {
            // A null root ends the walk without changing anything.
            if (root == null)
                return;
            root.layer = value;
            var t = root.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                SetLayersRecursively(t.GetChild(i).gameObject, value);
            }
        }
    }
}
