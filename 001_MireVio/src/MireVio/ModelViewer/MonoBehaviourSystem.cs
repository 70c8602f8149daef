/*
 * Registers each serialized object that implements ISystem as an external system of the default
 * service locator in Awake, and removes it in OnDestroy; null and non-ISystem entries are skipped.
 */
namespace MireVio.ModelViewer {
  using System.Linq;
  using UnityEngine;

  public class MonoBehaviourSystem : MonoBehaviour, ISystem {
    [SerializeField] private UnityEngine.Object[] systemsToAdd = new UnityEngine.Object[] {
    };

    protected virtual void Awake() {
      foreach(var s in systemsToAdd.Where(s => s != null).OfType<ISystem>()) {
        ServiceLocator.Default.AddExternalSystem(s);
      }
    }

    protected virtual void OnDestroy() {
      foreach(var s in systemsToAdd.Where(s => s != null).OfType<ISystem>()) {
        ServiceLocator.Default.RemoveExternalSystem(s);
      }
    }
  }
}
