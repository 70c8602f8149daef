/*
 * Keeps an instance of a prefab as its own child while enabled, creating it in Awake or OnEnable
 * and destroying it in OnDisable or OnDestroy. The null check on the instance stops Awake followed
 * by OnEnable from creating two copies.
 */
namespace MireVio.ModelViewer {
  using System;
  using UnityEngine;

  public class PlatformSystemGroup : MonoBehaviour {
    [Serializable, Flags]
    private enum PlatformFlags {
      None = 0,
      Windows = 1 << 0,
      MacOS = 1 << 1,
      Linux = 1 << 2,
    }

    [Tooltip("The platforms on which the systems (given by the prefab) should be included in the ServiceLocator"), SerializeField]
    private PlatformFlags platforms;
    [Tooltip("The prefab containing the systems that should be added to the ServiceLocator "), SerializeField]
    private GameObject prefab = default;

    private GameObject instance;

    /// <summary>
    /// Creation depends on the Windows bit alone; other bits do not change the result.
    /// </summary>
    private bool ShouldCreate {
      get {
        if((platforms & PlatformFlags.Windows) != 0) {
          return true;
        }

        return false;
      }
    }

    private void Awake() {
      CreateIfNeeded();
    }

    private void OnDestroy() {
      DestroyIfNeeded();
    }

    private void OnEnable() {
      CreateIfNeeded();
    }

    private void OnDisable() {
      DestroyIfNeeded();
    }

    private void CreateIfNeeded() {
      if(ShouldCreate && instance == null) {
        instance = Instantiate(prefab, transform);
        // Copying the name drops the "(Clone)" suffix Unity adds on Instantiate.
        instance.name = prefab.name;
      }
    }

    private void DestroyIfNeeded() {
      if(instance != null) {
        Destroy(instance);
        instance = null;
      }
    }
  }
}
