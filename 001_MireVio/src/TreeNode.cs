using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A tree of a GameObject hierarchy in which grouping objects without a Renderer are left out and
/// their children lifted up.
/// </summary>
public class TreeNode<T>
{
    public T Name { get; set; }      // Just to display for debugging
    public TreeNode<T> Parent { get; set; }
    public TreeNode<T> Root { get; set; }
    public List<TreeNode<T>> Children { get; set; }
    
    public GameObject GameObject { get; set; }
    public int Depth { get; set; }

    public int TotalNodeCount { get; set; }
    

    public TreeNode(T name, GameObject gameObject, int depth=0)
    {
        Name = name;
        GameObject = gameObject;
        Depth = depth;
        Children = new List<TreeNode<T>>();
        

        if (GameObject != null)
        {
            // Children are built recursively inside each child's constructor, so every subtree is
            // already built and cleaned before it is attached here.
            BuildChildNodes();
        }

        // Children are built before this node is attached to a parent, so Parent is null here and
        // this node becomes the root of its subtree; a parent built later takes the subtree over.
        if (Parent == null)
        {
            SetRoot(this);
            this.TotalNodeCount = 1 + Children.Sum(child => child.TotalNodeCount);
        } else {
            Root = Parent.Root;
            Root.TotalNodeCount++;
        }
            
    }

    private void BuildChildNodes()
    {
        // Create list of all children, keeps track of empty GameObjects 

        for (int i = 0; i < GameObject.transform.childCount; i++)
        {
            GameObject child = GameObject.transform.GetChild(i).gameObject;
            // The cast through object only succeeds when T is string, because the name is always a
            // string.
            TreeNode<T> node = new TreeNode<T>( (T)(object)child.name, child, Depth+1);
            this.AddChild(node);

        }

        //Clean nodes to create direct list of children
        CleanUpNoRendererNodes();
    }

    void CleanUpNoRendererNodes()
    {
        // The loop iterates over a copy because AddChild and RemoveChild change Children during
        // the pass.
        List<TreeNode<T>> tempNodeChildren = new(Children);
        
    
        // Clean pass, get list of all empty Gameobjects without a renderers, and move their children up to the parents list of children
        foreach (TreeNode<T> node in tempNodeChildren)
        {
            // Each child's own children were cleaned when it was built, so lifting one level
            // leaves only nodes that have a Renderer.
            if (node.GameObject.GetComponent<Renderer>() == null)
            {
                // Create list of all children nodes of a node w/o renderers
                foreach (TreeNode<T> n in node.Children.ToList())
                {
                    // Lifted nodes take this node's child depth in place of the removed parent's,
                    // and their descendants move up with them. They are appended after the
                    // existing children.
                    n.SetDepth(Depth + 1);
                    // Add nodes with renderers to the parent node, so parents children list can be resized
                    AddChild(n);
                }
                
                // Finally remove the empty node
                RemoveChild(node);
            } 
            
        }
       
    }
    
    private void SetRoot(TreeNode<T> root)
    {
        Root = root;
        foreach (TreeNode<T> child in Children)
            child.SetRoot(root);
    }

    private void SetDepth(int depth)
    {
        Depth = depth;
        foreach (TreeNode<T> child in Children)
            child.SetDepth(depth + 1);
    }

    public void AddChild(TreeNode<T> child)
    {
        child.Parent = this;
        this.Children.Add(child);
    }

    public void RemoveChild(TreeNode<T> child)
    {
        Children.Remove(child);
        child.Parent = null;
    }

    public string PrintTree(int depth=0)
    {

        // Prints one dash per level, for example "--Wheel" at depth 2.
        string indent = new string('-', depth);
       
        var result = $"{indent}{Name}\n";

        if (Children.Count == 0)
            return result;

        foreach (var child in Children )
            result += child.PrintTree(depth + 1);

        return result;
    }
    
    private string PrintDetailedTree(int depth=0)
    {

        string indent = new string('-', depth);
       
        var result = $"{indent}Node: {Name} (GameObject: {GameObject.name})\n";

        if (Children.Count == 0)
            return result;

        foreach (var child in Children )
            result += child.PrintTree(depth + 1);

        return result;
    }
}
