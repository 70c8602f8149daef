using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MireVio.ModelViewer;

/// <summary>
/// One row in the parts tree; it holds the model object it controls and its child rows for
/// collapsing.
/// </summary>
public class HierarchyItemInfo : MonoBehaviour
{
    public List<GameObject> children = new List<GameObject>();
    public GameObject gameObjectRef;
    public int gameObjectIndex;
    public HierarchyHandler hierarchyHandler;
    public GameObject baseHierarchyItem;
    public Toggle showHideChildrenToggle;
    public Toggle selectObjectToggle;
    public Toggle showHideObjectToggle;
    public GameObject modelIcon;
    public TMP_Text itemLabel;
    public int depth;

    /// <summary>
    /// Captured in Start before any selection so deselecting can restore it.
    /// </summary>
    private Material originalMaterial;


    void Start()
    {
        // sets text label
        if (itemLabel != null)
        {
            itemLabel.text = gameObject.name;
        }

        // gets our objects original material as we cannot manually put it in
        if (gameObjectRef.TryGetComponent<Renderer>(out var gameObjectRenderer))
        {
            // Uses renderer.material, which creates an instance if one was not made yet.
            originalMaterial = gameObjectRenderer.material;
        }

        // Only the root row's toggle also drives select-all; it then has two listeners, select-all
        // followed by its own select.
        if (selectObjectToggle != null && gameObjectRef.GetComponent<MV_ModelInfo>())
        {
            selectObjectToggle.onValueChanged.AddListener(hierarchyHandler.SelectAllToggle);
        }

        // adds all listeners
        if (showHideChildrenToggle != null)
        {
            showHideChildrenToggle.onValueChanged.AddListener(ShowHideChildren);
        }
        if (showHideObjectToggle != null)
        {
            showHideObjectToggle.onValueChanged.AddListener(ShowHideObject);
        }
        if (selectObjectToggle != null)
        {
            selectObjectToggle.onValueChanged.AddListener(SelectObjectToggle);
        }
    }

    // removes all listeners to stop memory leaks
    private void OnDestroy()
    {
        if (showHideChildrenToggle != null)
        {
            showHideChildrenToggle.onValueChanged.RemoveAllListeners();
        }
        if (selectObjectToggle != null)
        {
            selectObjectToggle.onValueChanged.RemoveAllListeners();
        }
        if (showHideObjectToggle != null)
        {
            showHideObjectToggle.onValueChanged.RemoveAllListeners();
        }
    }

    // handles hiding a hierarchy item when its parent is toggled
    private void ShowHideChildren(bool value)
    {
        // value true collapses, so child rows are deactivated.
        showHideChildrenToggle.transform.GetChild(0).GetComponent<Image>().sprite = value ? hierarchyHandler.HideChildrenToggleSprite : hierarchyHandler.ShowChildrenToggleSprite;

        foreach (GameObject child in children)
        {
            child.SetActive(!value);
            var childInfo = child.GetComponent<HierarchyItemInfo>();

            // recursively loops through children of children to set their active/not active on a parents toggle
            if (childInfo.children.Count != 0)
            {
                // Passes the same value, so grandchildren take the same hidden state as children;
                // it also sets that child's arrow sprite.
                childInfo.ShowHideChildren(value);
            }

        }
    }

    // show hide object toggles the game object
    private void ShowHideObject(bool isOn)
    {
        gameObjectRef.SetActive(!isOn);

        showHideObjectToggle.transform.GetChild(0).GetComponent<Image>().sprite = isOn ? hierarchyHandler.HideObjectToggleSprite : hierarchyHandler.ShowObjectToggleSprite;

        // Index -1 is sent for objects not in the handler's list, and the receiver would then fail
        // on lookup.
        var message = $"ShowHideObject:{gameObjectIndex}:{isOn}";

        // passes to the other application
        hierarchyHandler.PassOnMessage(message);
    }

    // sets the original material when toggled off / swaps model to clicked material when toggled on
    private void SelectObjectToggle(bool isOn)
    {
        if (isOn == false)
        {
            if (gameObjectRef.TryGetComponent<Renderer>(out var gameObjectRenderer))
            {
                gameObjectRenderer.material = originalMaterial;
                GetComponent<Image>().color = hierarchyHandler.DefaultColor;
            }
        }
        else
        {
            if (gameObjectRef.TryGetComponent<Renderer>(out var gameObjectRenderer))
            {
                gameObjectRenderer.material = hierarchyHandler.SelectedMaterial;
                GetComponent<Image>().color = hierarchyHandler.SelectedColor;
            }
        }

        // Looked up on each toggle instead of cached.
        var modelViewerSystem = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(this.gameObject.scene);

        // Notifies listeners such as clip planes to rebuild material lists after the swap.
        modelViewerSystem.InvokePropertyChanged();

        var message = $"ObjectToggle:{gameObjectIndex}:{isOn}";

        // passes to the other application
        hierarchyHandler.PassOnMessage(message);
    }

    // calls the hierarchy handler select all method
    // without this select all toggle cached wouldnt
    // refresh as it doesnt seem to work calling the
    // toggles select all on change event.
    private void SelectAllToggle(bool isOn)
    {
        hierarchyHandler.SelectAllToggle(isOn);
    }
}
