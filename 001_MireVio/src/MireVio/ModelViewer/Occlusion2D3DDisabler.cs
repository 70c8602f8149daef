/*
 * In Awake, when the service locator holds an IOcclusion2D3DSystem, disables each listed target;
 * Renderer is matched separately because it is not a Behaviour.
 */
namespace MireVio.ModelViewer {
  public class Occlusion2D3DDisabler : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField] private UnityEngine.Component[] targets = new UnityEngine.Component[] { };

    private void Awake() {
      if (ServiceLocator.Default.GetSystem<IOcclusion2D3DSystem>(optional: false) != null) {
        foreach (UnityEngine.Component target in targets) {
          switch (target) {
            case UnityEngine.Behaviour r: r.enabled = false; break;
            case UnityEngine.Renderer r: r.enabled = false; break;
          }
        }
      }
    }
  }
}
