using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using MireVio.ModelViewer;
using MireVio.DualMonitorApplication;

/// <summary>
/// Builds the parts tree UI in the 2D app and mirrors hide and highlight actions to the holographic
/// app over IPC.
/// </summary>
public class HierarchyHandler : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the model root, so list indices match the gameObjectIndex values sent over IPC.
    /// </summary>
    [SerializeField]
    private List<GameObject> currentModelGameObjects = new();
    /// <summary>
    /// Only objects with a Renderer contribute, so materials are offset by one from the object list
    /// when every child has a renderer; lookups use index - 1.
    /// </summary>
    [SerializeField]
    private List<Material> currentModelMaterials = new();
    [SerializeField]
    private GameObject modelHolder;
    [SerializeField]
    private GameObject scrollViewContent;
    [SerializeField]
    private GameObject hierarchyItemPrefab;
    [SerializeField]
    private Color defaultColor;
    [SerializeField]
    private Color selectedColor;
    [SerializeField]
    private Sprite showChildrenToggleSprite;
    [SerializeField]
    private Sprite hideChildrenToggleSprite;
    [SerializeField]
    private Sprite showObjectToggleSprite;
    [SerializeField]
    private Sprite hideObjectToggleSprite;
    [SerializeField]
    private Material selectedMaterial;

    private IModelViewer mvl;
    private DualMonitorApplicationBaseIPC dma;
    private MireVio.InterProcessCommunicator ipc;
    public Sprite HideChildrenToggleSprite => hideChildrenToggleSprite;
    public Sprite ShowChildrenToggleSprite => showChildrenToggleSprite;
    public Sprite HideObjectToggleSprite => hideObjectToggleSprite;
    public Sprite ShowObjectToggleSprite => showObjectToggleSprite;
    public Color DefaultColor => defaultColor;
    public Color SelectedColor => selectedColor;
    public Material SelectedMaterial => selectedMaterial;




    void Start()
    {
        // Get the current scene in which this object exists
        Scene scene = this.gameObject.scene;

        // setup mvl
        mvl = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(scene);
        // setup dma and ipc
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(scene);
        // dma must exist in this scene; ipc may be null, which is checked before subscribing.
        ipc = dma.ipc;

        // clear game objects list
        currentModelGameObjects.Clear();

        // setup ipc receiver
        if(ipc != null) 
            ipc.OnMessageReceived += ReceiveMessage;

        // add invoke actions
        mvl.onModelLoaded += GetCurrentModelGameObjects;
        // Order matters: the object list must be filled before the hierarchy items read indices
        // from it.
        mvl.onModelLoaded += CreateHierarchy;
        mvl.onActiveModelChanged += GetCurrentModelGameObjects;
        mvl.onActiveModelChanged += CreateHierarchy;

        // model loaded for welronor only
        if(dma.IsWELRONOR)
        {
            // These second subscriptions mean the WELRONOR side runs GetCurrentModelGameObjects twice
            // per event.
            mvl.onModelLoaded += GetCurrentModelGameObjects;
            mvl.onActiveModelChanged += GetCurrentModelGameObjects;
        }
    }

    private void OnDestroy()
    {
        if(ipc != null)
            ipc.OnMessageReceived -= ReceiveMessage;
    }

    // method to get all children of a game object
    private List<GameObject> GetAllChildren(GameObject parent, bool includeParent = false)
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
    
    private void GetCurrentModelMaterials()
    {
        currentModelMaterials.Clear();

        // loops through and extracts all materials from the current models game objects 
        foreach (var g in currentModelGameObjects) 
        {
            if(g.TryGetComponent<Renderer>(out var gRenderer))
            {
                // Reads renderer.material, which creates a per-renderer instance; these are the
                // materials restored on deselect.
                currentModelMaterials.Add(gRenderer.material);
            }
        }
    }

    private void GetCurrentModelGameObjects(ModelLoadResults model)
    {
        ResetToDefaultHierarchyValuesOnChange();
        if (currentModelGameObjects.Count != 0)
        {
            currentModelGameObjects.Clear();
        }
        // The root is included at index 0, which keeps indices in step with the hierarchy items.
        currentModelGameObjects = GetAllChildren(model.gameObject, true);
        GetCurrentModelMaterials();
    }

    // used on model loaded and
    // load current model gameobjects
    private void GetCurrentModelGameObjects()
    {
        ResetToDefaultHierarchyValuesOnChange();
        if (currentModelGameObjects.Count != 0)
        {
            currentModelGameObjects.Clear();
        }
        // Assumes the holder's child order matches ActiveModelIndex.
        Transform modelTransform = this.modelHolder.transform.GetChild(mvl.ActiveModelIndex);
        currentModelGameObjects = GetAllChildren(modelTransform.gameObject, true);
        GetCurrentModelMaterials();
    }

    // remove destroys all hierarchy item boxes
    private void RemoveOldHierarchy()
    {
        // if we are 2d and the content holder has children
        if (dma.Is2D && scrollViewContent.transform.childCount > 0)
        {
            // removes all old hierarchy items
            foreach (Transform item in scrollViewContent.transform)
            {
                // Destroy is deferred to the end of the frame, so new items may briefly coexist
                // with old ones.
                Destroy(item.gameObject);
            }
        }
    }

    // adds the model info component to the model
    private void AddModelInfoScript(ModelLoadResults model)
    {
        model.gameObject.AddComponent<MV_ModelInfo>();
    }

    // create hierarchy used when the model changes in the active model holder
    private void CreateHierarchy()
    {
        RemoveOldHierarchy();
        CreateHierarchy(mvl.ActiveModel);
    }

    
    // create hierarchy used for newly loaded models
    private void CreateHierarchy(ModelLoadResults model)
    {
        CreateHierarchy(model.gameObject);
    }

    /// <summary>
    /// Only the 2D app builds UI; the tree comes from MV_ModelInfo, so a model without that
    /// component shows no hierarchy.
    /// </summary>
    private void CreateHierarchy(GameObject gameObject)
    {
        RemoveOldHierarchy();

        // only create hierarchy if we are 2d
        if (dma.Is2D)
        {
            // getting the active models tree node
            if (gameObject.GetComponent<MV_ModelInfo>())
            {
                var rootNode = gameObject.GetComponent<MV_ModelInfo>().treeNode;
                LoopTree(rootNode);
            }
        }
    }

    // loops creating hierarchy box for every child in the model gameobject
    private GameObject LoopTree(TreeNode<string> node, GameObject parent = null)
    {
        // check if we have children
        bool hasChildren = node.Children.Count > 0;

        // Depth-first, so items are created in pre-order and appear in the scroll view in that
        // order.
        var go = CreateHierarchyItem(node.GameObject.name, node.GameObject, hasChildren, node.Depth);

        // set the current nodes parent
        if (parent != null)
        {
            if (parent.GetComponent<HierarchyItemInfo>() != null)
            {
                // Records the child item on its parent item so collapsing the parent can hide it.
                parent.GetComponent<HierarchyItemInfo>().children.Add(go);
            }
        }

        // create items for children - pass our item so the child can parent itself to us.
        if (hasChildren)
        {
            foreach (var child in node.Children)
            {
                LoopTree(child, go);
            }
        }

        return go;
    }

    // creates a hierarchy item box for the given model gameobject
    private GameObject CreateHierarchyItem(string name, GameObject gameObject, bool hasChildren, int depth, GameObject parent = null)
    {
        GameObject hierarchyItemContainer = Instantiate(hierarchyItemPrefab, scrollViewContent.transform);
        hierarchyItemContainer.name = $"{name} Container";
        GameObject hierarchyItem = hierarchyItemContainer.transform.GetChild(0).gameObject;
        hierarchyItem.name = $"{name}";
        hierarchyItem.GetComponent<HierarchyItemInfo>().gameObjectRef = gameObject;
        hierarchyItem.GetComponent<HierarchyItemInfo>().hierarchyHandler = this;
        // IndexOf gives -1 for an object not collected, for example a node without a Renderer that
        // is not the root.
        hierarchyItem.GetComponent<HierarchyItemInfo>().gameObjectIndex = currentModelGameObjects.IndexOf(gameObject);
        hierarchyItem.GetComponent<HierarchyItemInfo>().depth = depth;

        hierarchyItem.GetComponent<HierarchyItemInfo>().modelIcon.SetActive(depth == 0);

        hierarchyItem.GetComponent<HierarchyItemInfo>().showHideChildrenToggle.gameObject.SetActive(hasChildren);

        RectTransform rectTransform = hierarchyItem.GetComponent<RectTransform>();
        // Indents each item 25 units per depth level, so depth 3 gives a 75-unit left offset.
        rectTransform.offsetMin = new Vector2(depth * 25, rectTransform.offsetMin.y);

        return hierarchyItem;
    }

    public void PassOnMessage(string message)
    {
        ipc?.SendData(message);
    }

    // receive message invoke method
    private void ReceiveMessage(string message)
    {
        // Messages are "Name:index:bool" or "SelectAll:bool"; a malformed message makes Parse
        // throw.
        if (dma.IsWELRONOR) // only want the welronor to respond to inputs from 2d app
        {
            if (message.StartsWith("ShowHideObject"))
            {
                string[] subMessages = message.Split(":");
                ShowHideObjectToggle(int.Parse(subMessages[1]), bool.Parse(subMessages[2]));
            }
            else if (message.StartsWith("ObjectToggle"))
            {
                string[] subMessages = message.Split(":");
                SelectObjectToggle(int.Parse(subMessages[1]), bool.Parse(subMessages[2]));
            }
            else if (message.StartsWith("SelectAll"))
            {
                string[] subMessages = message.Split(":");
                SelectAllToggle(bool.Parse(subMessages[1]));
            }
        }
    }

    // toggles the GameObject to active base on its value
    private void ShowHideObjectToggle(int index, bool isOn)
    {
        // isOn means hidden, so true deactivates the object.
        currentModelGameObjects[index].SetActive(!isOn);
    }

    private void ResetToDefaultHierarchyValuesOnChange()
    {
        SelectAllToggle(false);
        // Starts at 1: the model root at index 0 is shown or hidden by the model viewer itself.
        for (int i = 1; i < currentModelGameObjects.Count; i++)
        {
            ShowHideObjectToggle(i, false);
        }
    }

    // select the material on the game object or rests to its
    // previous material based on its value and updates ui colour
    private void SelectObjectToggle(int index, bool isOn)
    {
        var g = currentModelGameObjects[index];

        if (isOn)
        {
            if (g.TryGetComponent<Renderer>(out var gRenderer))
            {
                gRenderer.material = selectedMaterial;
            }
        }
        else
        {
            if (g.TryGetComponent<Renderer>(out var gRenderer))
            {
                // Uses index - 1 because the root at index 0 has no stored material.
                gRenderer.material = currentModelMaterials[index - 1];
            }
        }

        // updates the shaders for drawing
        mvl.InvokePropertyChanged();
    }

    // select all button
    public void SelectAllToggle(bool isOn)
    {
        if (isOn)
        {
            // we skip the first game object as its the model holder and we do not want it highlighted
            for (int i = 1; i < currentModelGameObjects.Count; i++)
            {
                if (currentModelGameObjects[i].GetComponent<Renderer>())
                {
                    currentModelGameObjects[i].GetComponent<Renderer>().material = selectedMaterial;
                }
            }
        }
        else
        {
            for (int i = 1; i < currentModelGameObjects.Count; i++)
            {
                if (currentModelGameObjects[i].TryGetComponent<Renderer>(out var gRenderer))
                {
                    gRenderer.material = currentModelMaterials[i - 1];
                }
            }
        }

        if (dma.Is2D && ipc != null)
        {
            // Only the 2D app forwards, which keeps the WELRONOR from sending the message back.
            ipc.SendData($"SelectAll:{isOn.ToString()}");
        }
    }
}
