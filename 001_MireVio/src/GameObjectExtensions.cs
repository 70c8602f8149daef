using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Recursion adds only descendants that have a Renderer, but it still walks through descendants
    /// that lack one; the parent is added regardless of its components when includeParent is true.
    /// </summary>
    public static List<GameObject> GetAllChildren(this GameObject parent, bool includeParent = false)
    {
        List<GameObject> children = new List<GameObject>();

        if (parent == null)
        {
            return children;
        }

        if (includeParent)
        {
            children.Add(parent);
        }

        foreach (Transform child in parent.transform)
        {
            // Add the child to the list if it has a Renderer component
            if (child.gameObject.GetComponent<Renderer>())
            {
                children.Add(child.gameObject);
            }

            // Recursively get children of the child
            children.AddRange(GetAllChildren(child.gameObject));
        }

        return children;
    }
    /// <summary>
    /// Same depth-first walk as GetAllChildren, but filters on T, and also applies that filter to
    /// the parent.
    /// </summary>
    public static List<GameObject> GetAllChildrenWithComponent<T>(this GameObject parent, bool includeParent = false) where T : Component
    {
        List<GameObject> children = new List<GameObject>();

        if (parent == null)
        {
            return children;
        }

        if (includeParent && parent.GetComponent<T>() != null)
        {
            children.Add(parent);
        }

        foreach (Transform child in parent.transform)
        {
            // Add the child to the list if it has a T component
            if (child.gameObject.GetComponent<T>() != null)
            {
                children.Add(child.gameObject);
            }

            // Recursively get children of the child
            children.AddRange(GetAllChildrenWithComponent<T>(child.gameObject));
        }

        return children;
    }
}
