/*
 * Tests the X slice plane in both windows, and the slice panel lock for models loaded as .glb.
 * GlbLoader is a stub loader registered as an external system and removed again on Dispose. The
 * test loads part.stp after writing part.x3d with one shape translated to (4, 4, 4). It opens X
 * slicing, sets the slider, flips the plane and hides the planes. After each step both windows'
 * planes and materials are checked against each other. A .glb loaded through the stub then leaves
 * 10 slice controls non-interactable.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class SliceTests
    {
        /// <summary>
        /// Ignores the path and context and returns, as an already completed task, whatever object
        /// the delegate builds.
        /// </summary>
        public sealed class GlbLoader : IModelAssetLoader, IDisposable
        {
            readonly Func<GameObject> build;

            GlbLoader(Func<GameObject> build)
            {
                this.build = build;
            }

            public string[] SupportedFileExtensions => new[] { ".glb" };

            public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context)
            {
                return Task.FromResult(new ModelLoadResults { gameObject = build() });
            }

            public void Dispose()
            {
                ServiceLocator.Default.RemoveExternalSystem(this);
            }

            /// <summary>
            /// The default build makes one root-level part named "glb" with a renderer of type T.
            /// </summary>
            public static GlbLoader Register<T>() where T : Renderer
            {
                return Register(() => Part<T>("glb", null));
            }

            public static GlbLoader Register(Func<GameObject> build)
            {
                var loader = new GlbLoader(build);
                ServiceLocator.Default.AddExternalSystem(loader);
                return loader;
            }

            /// <summary>
            /// The two-vertex mesh spans (0,0,0) to (1,1,1). A SkinnedMeshRenderer draws its own
            /// sharedMesh rather than the MeshFilter's, so the mesh is assigned there too.
            /// </summary>
            public static GameObject Part<T>(string name, GameObject parent) where T : Renderer
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent == null ? null : parent.transform, false);
                var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.one } };
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer = go.AddComponent<T>();
                renderer.sharedMaterial = new Material(Shader.Find("Standard"));
                if (renderer is SkinnedMeshRenderer skinned)
                {
                    skinned.sharedMesh = mesh;
                }
                return go;
            }
        }

        internal static void Near(Vector3 expected, Vector3 actual)
        {
            // Vectors are equal within a distance of 0.001, and a failure message prints both.
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void SlicePlanesFollowTheirControlsInBothWindowsClipTheCadMaterialsAndLockForGlb()
        {
            using var viewer = new ViewerHost();
            var scenes = new[] { viewer.Desktop, viewer.Hologram };
            var windows = scenes.Select(ViewerHost.In<MV_LoadModel>).ToArray();
            var planes = scenes.Select(s => ViewerHost.Field<GameObject>(ViewerHost.In<SliceViewHandler>(s), "slicePlaneX")).ToArray();
            viewer.Write("part.x3d", HierarchyTests.X3D("<Transform id=\"t\" translation=\"4 4 4\">" + HierarchyTests.Shape("body") + "</Transform>"));
            windows[0].LoadModel(viewer.Write("part.stp", "ISO-10303-21;"));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 1)));
            // The slice slider only exists once its toggle is on.
            Assert.Null(GameObject.Find("X Slice Slider"));

            Host.Command("click X Slice Toggle");
            // The test waits on the hologram plane, while the desktop plane is already active.
            Assert.True(ViewerHost.StepUntil(() => planes[1].activeSelf));
            Assert.True(planes[0].activeSelf);
            Assert.NotNull(GameObject.Find("X Slice Slider"));
            Assert.NotNull(GameObject.Find("X Flip Toggle"));

            Host.Command("set X Slice Slider 0.25");
            var renderers = windows.Select(w => w.ActiveModel.GetComponentsInChildren<Renderer>()).ToArray();
            Bounds bounds = renderers[0][0].bounds;
            // The slider fraction maps across the first renderer's bounds: bounds from x 4 to 6
            // would give 4 + 0.25 × 2 = 4.5.
            float x = bounds.min.x + 0.25f * bounds.size.x;
            Assert.True(ViewerHost.StepUntil(() => Mathf.Abs(planes[1].transform.position.x - x) < 1e-3f));
            // One more frame lets the desktop plane and the materials catch up before both windows
            // are checked.
            Host.Step();
            for (int w = 0; w < 2; w++)
            {
                Assert.Equal(x, planes[w].transform.position.x, 3);
                Near(Vector3.right, planes[w].transform.forward);
                var material = renderers[w][0].sharedMaterial;
                // The model's materials are swapped for a vertex-color shader that carries the
                // plane's position and normal.
                Assert.Equal("Standard (Vertex Color)", material.shader.name);
                Near(planes[w].transform.position, material.GetVector(Shader.PropertyToID("_PlanePositionX")));
                Near(planes[w].transform.forward, material.GetVector(Shader.PropertyToID("_SliceVectorX")));
            }

            // The flip turns the normal to point left, and hiding disables every renderer under
            // the plane's parent, including inactive ones.
            Host.Command("click X Flip Toggle");
            Host.Command("click Hide Planes Toggle");
            Assert.True(ViewerHost.StepUntil(() => !planes[1].GetComponent<Renderer>().enabled));
            Assert.True(ViewerHost.StepUntil(() => Vector3.Distance(planes[1].transform.forward, Vector3.left) < 1e-3f));
            Host.Step();
            for (int w = 0; w < 2; w++)
            {
                Near(Vector3.left, planes[w].transform.forward);
                Near(Vector3.left, renderers[w][0].sharedMaterial.GetVector(Shader.PropertyToID("_SliceVectorX")));
                Assert.All(planes[w].transform.parent.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
            }

            // The using declaration removes the stub loader from the locator when the test ends.
            using var loader = GlbLoader.Register<MeshRenderer>();
            windows[0].LoadModel(viewer.Write("flat.glb", ""));
            Assert.True(ViewerHost.StepUntil(() => windows.All(w => w.ImportedModelCount == 2)));
            Assert.Equal(10, GameObject.Find("Slice View Panel").GetComponentsInChildren<Selectable>(true).Count(s => !s.interactable));
        }
    }
}
