/*
 * Stores the hologram camera's position, rotation and size under an integer model index, and
 * restores them on request. Start fetches HologramCamera.Instance only on the WELRONOR side, so
 * saving and loading work only there, after Start has run. Saving twice for the same index updates
 * the existing entry in place. Loading an index that was never saved logs an error and leaves the
 * camera unchanged.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using MireVio;
using MireVio.DualMonitorApplication;


/// <summary>
/// A plain snapshot of one camera pose and its zoom.
/// </summary>
[System.Serializable]
public class ModelPositionData
{
    public Vector3 cameraPosition;
    public Quaternion cameraRotation;
    public float cameraSize;

    public ModelPositionData(Vector3 cameraPosition, Quaternion cameraRotation, float cameraSize)
    {
        this.cameraPosition = cameraPosition;
        this.cameraRotation = cameraRotation;
        this.cameraSize = cameraSize;
    }
}


public class MV_ModelPosition : MonoBehaviour
{
    /// <summary>
    /// Holds one entry per model index; entries are reused rather than replaced.
    /// </summary>
    private Dictionary<int, ModelPositionData> savedData = new Dictionary<int, ModelPositionData>();

    HologramCamera hologramCamera;
    DualMonitorApplicationBaseIPC dma;

    void Start()
    {
        dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene);

        if (dma.IsWELRONOR)
        {
            hologramCamera = HologramCamera.Instance;
        }
    }

    public void SavePositionRotationZoom(int modelIndex)
    {
        Transform cameraTransform = hologramCamera.transform;
        // Because the stored object is mutated directly, no new dictionary entry is needed.
        if (savedData.TryGetValue(modelIndex, out ModelPositionData savedModelData))
        {

            savedModelData.cameraPosition = cameraTransform.position;
            savedModelData.cameraRotation = cameraTransform.rotation;
            savedModelData.cameraSize = hologramCamera.CameraProperties.Size;


        }
        else
        {
            // create appropriate data
            ModelPositionData newMPD = new ModelPositionData(cameraTransform.position, cameraTransform.rotation, hologramCamera.CameraProperties.Size);
            savedData.Add(modelIndex, newMPD);
        }

    }

    public void LoadPositionRotationZoom(int modelIndex)
    {
        if (savedData.TryGetValue(modelIndex, out ModelPositionData savedModelData))
        {
            hologramCamera.transform.position = savedModelData.cameraPosition;
            hologramCamera.transform.rotation = savedModelData.cameraRotation;
            hologramCamera.CameraProperties.Size = savedModelData.cameraSize;

        }
        else
        {
            Debug.LogError($"There was no {nameof(ModelPositionData)} for Model {modelIndex}!");
        }
    }
}
