/*
 * In Awake, activates its GameObject only if a bootstrapper type with the configured name exists
 * in a loaded assembly.
 */
namespace MireVio.ModelViewer {
  using UnityEngine;
  
  public class PluginGameObjectActivator : MonoBehaviour {
    [SerializeField] private string bootstrapperClassName = "WELRONOR2D3DPluginBootstrapper";

    private void Awake() {
      var active = ServiceLocator.IsPluginActive(bootstrapperClassName);
      if(gameObject.activeSelf != active) {
        gameObject.SetActive(active);
      }
    }
  }
}
