/*
 * Writes this object's position and forward direction into one axis's clipping-plane shader
 * properties, on each material of the active model that uses the target shader. OnEnable finds the
 * model viewer, picks the property IDs and collects materials. It then subscribes to model-load,
 * active-model-change and property-change notifications, and each of these rebuilds the list.
 * Update writes the transform every frame while the model is not glTF and the list is non-empty.
 * OnDisable unsubscribes and writes fixed reset values.
 */
using System.Collections.Generic;
using UnityEngine;
using MireVio.ModelViewer;

public class ClippingPlaneUpdater : MonoBehaviour, IModelChangeListener
{
    [SerializeField]
    Axis axis;

    [SerializeField]
    Shader targetShader;

    private IModelViewer mvl;

    private int positionProperty;
    private int sliceProperty;
    private bool isGLTFModel = false;
    private List<Material> targetMaterials = new List<Material>();

    public int ModelPropertyChangeOrder => 0;

    [System.Serializable]
    private enum Axis { X, Y, Z }

    /// <summary>
    /// Editor Reset callback: picks the axis from the last character of the object's name. For
    /// example, "PlaneZ" gives Axis.Z, and any other ending leaves axis unchanged.
    /// </summary>
    void Reset()
    {
        var n = name;

        if (n.EndsWith("X"))
            axis = Axis.X;
        else if (n.EndsWith("Y"))
            axis = Axis.Y;
        else if (n.EndsWith("Z"))
            axis = Axis.Z;
    }

    // Called when the axis is enabled
    internal void OnEnable()
    {
        mvl = ServiceLocator.Default.GetSystemInCurrentScene<IModelViewer>(gameObject.scene);

        // This first call still sees isGLTFModel from the previous model. UpdateTargetMaterials
        // recomputes the flag and then calls it again.
        UpdateShaderProperties();
        UpdateTargetMaterials();

        mvl.onModelLoaded += UpdateTargetMaterials;
        // Subscribing to onModelActiveChanged to update if model changes!
        mvl.onActiveModelChanged += UpdateTargetMaterials;

        mvl.RegisterPropertyChangeListener(this);
    }

    internal void OnDisable()
    {
        if (mvl != null)
        {
            mvl.onModelLoaded -= UpdateTargetMaterials;
            mvl.onActiveModelChanged -= UpdateTargetMaterials;
            mvl.UnregisterPropertyChangeListener(this);
        }

        // Applies the same condition as Update, so only non-glTF models with collected materials
        // get the reset values.
        if (!isGLTFModel && targetMaterials.Count > 0)
        {
            ResetThisAxis();
        }

    }

    private void Update()
    {
        if (!isGLTFModel && targetMaterials.Count > 0)
        {
            UpdateMaterialParams();
        }

    }

    internal void ResetThisAxis()
    {
        foreach (Material mat in targetMaterials)
        {
            mat.SetVector(positionProperty, new Vector3(100, 100, 100));
            mat.SetVector(sliceProperty, Vector3.zero);
        }
    }

    public void OnModelPropertiesChanged(GameObject model)
    {
        UpdateTargetMaterials();
    }

    private void UpdateShaderProperties()
    {
        // IDs are assigned only when an active model exists and isGLTFModel is false. Otherwise
        // they keep their earlier values, which start at 0.
        if(mvl.ActiveModel != null)
        {
            if (mvl?.ActiveModel != null && !isGLTFModel)
            {
                switch (axis)
                {
                    case Axis.X:
                        positionProperty = Shader.PropertyToID("_PlanePositionX");
                        sliceProperty = Shader.PropertyToID("_SliceVectorX");
                        break;
                    case Axis.Y:
                        positionProperty = Shader.PropertyToID("_PlanePositionY");
                        sliceProperty = Shader.PropertyToID("_SliceVectorY");
                        break;
                    case Axis.Z:
                        positionProperty = Shader.PropertyToID("_PlanePositionZ");
                        sliceProperty = Shader.PropertyToID("_SliceVectorZ");
                        break;
                }
            }
        }
    }

    void UpdateTargetMaterials()
    {
        UpdateTargetMaterials(mvl.ActiveModel);
    }

    void UpdateTargetMaterials(ModelLoadResults model)
    {
        UpdateTargetMaterials(model.gameObject);
    }

    internal void UpdateTargetMaterials(GameObject model)
    {
        if (model != null)
        {
            
            // The list is rebuilt from scratch. With a null model it is left as it was, and only
            // the log line runs.
            targetMaterials.Clear();

            var modelInfo = model.GetComponent<MV_ModelInfo>();
            if (modelInfo != null)
            {
                string extension = modelInfo.fileExtension.ToLower();
                // The extension is lowercased first, so ".GLB" becomes ".glb" and counts as glTF.
                // Such models collect no materials.
                isGLTFModel = extension.Contains("gltf") || extension.Contains("glb");
            }
            else
            {
                isGLTFModel = false;
            }

            var rends = model.GetComponentsInChildren<Renderer>(); // Get the Renderer data of all the children from the model that we want to slice
            if (!isGLTFModel)
            {
                foreach (var rend in rends)
                {
                    // The shader test reads sharedMaterial, but the list stores rend.material. In
                    // Unity that gives the renderer its own material instance, so later SetVector
                    // calls do not change the shared asset.
                    if (rend.sharedMaterial != null && rend.sharedMaterial.shader == targetShader)
                        targetMaterials.Add(rend.material); // Adds the renderer material to a list of all the materials on the model
                }
            }

            UpdateShaderProperties();
            if (targetMaterials.Count > 0)
            {
                UpdateMaterialParams();
            }
        }
        Debug.Log($"ClippingPlaneUpdater: Model type = {(isGLTFModel ? "GLTF/GLB" : "Other")}, Materials found = {targetMaterials.Count}");
    }

    private void UpdateMaterialParams()
    {
        // Both IDs stay 0 until UpdateShaderProperties assigns them, so nothing is written before
        // then.
        if (positionProperty == 0 || sliceProperty == 0)
        {
            return;
        }

        foreach (var m in targetMaterials)
        {
            m.SetVector(positionProperty, transform.position);
            m.SetVector(sliceProperty, transform.forward);
        }
    }
}
