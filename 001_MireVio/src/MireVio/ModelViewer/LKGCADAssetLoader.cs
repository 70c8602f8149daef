namespace MireVio.ModelViewer {
  using System.IO;
  using UnityEngine;
  using CADImporter_V2;
  using System.Threading.Tasks;

  /// <summary>
  /// Loads STEP and IGES files through CADImporter and converts materials to a vertex-colour
  /// shader.
  /// </summary>
  public class LKGCADAssetLoader : MonoBehaviour, IModelAssetLoader {
    public string[] SupportedFileExtensions {
      get {
        return supportedFileExtensions;
      }
    }

    private string[] supportedFileExtensions = new[] { ".step", ".stp", ".iges", ".igs" };

    public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context) {
      var tcs = new TaskCompletionSource<ModelLoadResults>();
      var startTime = System.DateTime.Now;
      string modelName = Path.GetFileNameWithoutExtension(filePath);

      Debug.Log(@"Calling CADImporter.TaskImport(" + filePath + ", ...)...");
      // The task finishes only when the import callback runs; no path here sets an exception.
      CADImporter.TaskImport(filePath,
                (mainObject) => {
                  // A failed import calls back with nothing, which the viewer reports as a load
                  // that returned no GameObject.
                  if (mainObject == null) {
                    tcs.TrySetResult(new ModelLoadResults { gameObject = null, animationNames = null });
                    return;
                  }
                  mainObject.name = modelName;
                  // instead of using EdgesLines scripts, we will use the vertex color for lines (if available)
                  foreach (var edgesLines in mainObject.GetComponentsInChildren<EdgesLines>()) {
                    // Edge-line scripts are disabled because edges come from vertex colour
                    // instead.
                    edgesLines.enabled = false;
                  }

                  // we're going to replace all shaders with the Vertex Color version
                  // with this, we don't have to use edges and solid, or line/cube/sphere mesh variations
                  if (replacementShader == null) {
                    // The shader lookup is cached; if it is missing the model keeps its imported
                    // materials.
                    replacementShader = Shader.Find("Standard (Vertex Color)");
                  }

                  if (replacementShader != null) {
                    foreach (var renderer in mainObject.GetComponentsInChildren<Renderer>()) {
                      var materials = renderer.sharedMaterials;

                      for (int i = 0; i < materials.Length; i++) {
                        var sourceMat = materials[i];
                        // A new material is made per slot so imported materials are not changed in
                        // place.
                        var replacementMat = new Material(replacementShader);

                        // enable the same keywords (needed def for render mode)
                        foreach (var keyword in sourceMat.enabledKeywords) {
                          // Keywords are copied first so the render mode matches the source
                          // material.
                          replacementMat.EnableKeyword(in keyword);
                        }

                        // "enable" VERTEXCOLOR
                        replacementMat.EnableKeyword("_VERTEXCOLOR");

                        // copy all properties (needed def for metallic/smoothness)
                        replacementMat.CopyMatchingPropertiesFromMaterial(sourceMat);
                        materials[i] = replacementMat;
                      }
                      // Assigns the replaced array back; changing the copy from sharedMaterials
                      // alone has no effect.
                      renderer.materials = materials;
                    }
                  }
                  Debug.Log(@"COMPLETED after " + (System.DateTime.Now - startTime).TotalSeconds.ToString("F3") + "sec.");
                  tcs.TrySetResult(new ModelLoadResults { gameObject = mainObject, animationNames = null });
                }
      );
      return tcs.Task;
    }
    private Shader replacementShader;
  }
}
