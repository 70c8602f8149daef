/*
 * Fits a loaded model to the main camera, then with a HologramCamera rescales and recenters it at
 * the origin, and attaches an animation manager.
 */
namespace MireVio.ModelViewer {
  using TriLibCore.Extensions;
  using UnityEngine;

  public class SceneSetupSystem : MonoBehaviour, ISceneSetupSystem {
    public void SetupModelInScene(GameObject model, string[] animationNames, ModelLoadContext context) {
      if(model == null) {
        return;
      }
      var mainCamera = Camera.main;
      if(mainCamera != null) {
        mainCamera.FitObjectToCameraBounds(model, 3.0f, true);
      }

      if(HologramCamera.Instance != null) {
        var bounds = model.CalculateBounds();
        var size = bounds.extents.magnitude;
        // Extents magnitude 2 scales by 5, giving 10.
        model.transform.localScale *= (10f / size);
        bounds = model.CalculateBounds();
        size = bounds.extents.magnitude;
        if(!float.IsNaN(size)) {
          model.transform.position -= bounds.center;
        }
      }

      model.AddComponent<MV_AnimationManager>()
        .SetupAnimations(animationNames);
    }
  }
}
