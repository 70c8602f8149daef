/*
 * Covers plugin bootstrapping, platform system groups, the occlusion disabler, occluder shape
 * collection and GameObject tree helpers. The counting bootstrapper and the proxy occlusion system
 * are the fixtures. xUnit builds a new instance per test, so the constructor resets the host and
 * registers scene assets before each one. Components are added to inactive objects, configured
 * through Set, and then activated, so the components start with their fields already set. The
 * occlusion test registers its proxy system partway through. One disabler made before it and
 * another made after it show the difference.
 */
using System.Linq;
using System.Reflection;
using MireVio.ModelViewer;
using MireVio.ModelViewer.UI;
using MireVioExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ViewerTests
{
    public class WELRONOR2D3DPluginBootstrapper : IModelViewerBootstrapper
    {
        /// <summary>
        /// Static, so the count survives across instances; the test reads it before and after first
        /// touching ServiceLocator.Default.
        /// </summary>
        public static int Runs;

        public void Bootstrap(ServiceLocator locator)
        {
            Runs++;
        }
    }

    public class OcclusionSystem : DispatchProxy
    {
        /// <summary>
        /// Answers every call with null and does nothing else. The test only needs an object that
        /// implements the occlusion interface.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return null;
        }
    }

    public class PluginTests
    {
        public PluginTests()
        {
            Host.Reset();
            ViewerScene.RegisterAssets();
        }

        [Fact]
        public void BootstrapperRunsOnceWhenTheLocatorIsMadeAndActivatesItsPluginObjects()
        {
            int runs = WELRONOR2D3DPluginBootstrapper.Runs;
            // The first access creates the locator and runs the bootstrapper, and the second
            // returns the same instance, so Runs rises by exactly one.
            Assert.Same(ServiceLocator.Default, ServiceLocator.Default);
            Assert.Equal(runs + 1, WELRONOR2D3DPluginBootstrapper.Runs);

            var kept = new GameObject("Plugin");
            kept.SetActive(false);
            kept.AddComponent<PluginGameObjectActivator>();
            var dropped = new GameObject("Other Plugin");
            dropped.SetActive(false);
            // An activator naming a bootstrapper class that does not exist deactivates its object
            // once it is switched on.
            dropped.AddComponent<PluginGameObjectActivator>().Set("bootstrapperClassName", "MissingBootstrapper");
            kept.SetActive(true);
            dropped.SetActive(true);
            Assert.True(kept.activeSelf);
            Assert.False(dropped.activeSelf);
        }

        [Fact]
        public void PlatformSystemGroupCreatesItsSystemsOnlyForWindowsAndDestroysThemWhenDisabled()
        {
            var group = ServiceLocator.Default.transform.Find("Platform Systems").gameObject;
            Assert.NotNull(ServiceLocator.Default.GetSystem<ISceneSetupSystem>());
            group.SetActive(false);
            // A frame is run because Unity's Destroy takes effect at the end of the frame, not at
            // the call.
            Host.Step();
            Assert.Null(ServiceLocator.Default.GetSystem<ISceneSetupSystem>(true));
            Assert.Equal(0, group.transform.childCount);
            group.SetActive(true);
            // Re-enabling the group recreates its "Systems" child at once.
            Assert.Equal("Systems", group.transform.GetChild(0).name);

            var linuxOnly = new GameObject("Linux Systems");
            linuxOnly.SetActive(false);
            // A group limited to Linux, given the same prefab, creates no children on this
            // platform.
            linuxOnly.AddComponent<PlatformSystemGroup>().Set("platforms", "Linux").Set("prefab", group.transform.GetChild(0).gameObject);
            linuxOnly.SetActive(true);
            Assert.Equal(0, linuxOnly.transform.childCount);
        }

        [Fact]
        public void OcclusionDisablerTurnsItsTargetsOffOnlyWithAnOcclusionSystem()
        {
            GameObject Targets()
            {
                var go = new GameObject("Occluded");
                go.SetActive(false);
                var light = go.AddComponent<Light>();
                var renderer = go.AddComponent<MeshRenderer>();
                // The targets include a Transform, which has no enabled flag, beside a Light and a
                // MeshRenderer.
                go.AddComponent<Occlusion2D3DDisabler>().Set("targets", new Component[] { light, renderer, go.transform });
                go.SetActive(true);
                return go;
            }

            var without = Targets();
            Assert.True(without.GetComponent<Light>().enabled && without.GetComponent<MeshRenderer>().enabled);
            ServiceLocator.Default.AddExternalSystem(DispatchProxy.Create<IOcclusion2D3DSystem, OcclusionSystem>());
            var with = Targets();
            // Only a disabler started after the proxy was registered turns its Light and renderer
            // off.
            Assert.False(with.GetComponent<Light>().enabled || with.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void OccluderShapesFollowAlphaRecursionIgnoredChildrenAndCanvasGroup()
        {
            var root = new GameObject("Panel", typeof(RectTransform));
            root.SetActive(false);
            var occluder = root.AddComponent<UIOccluder2D3D>();
            root.AddComponent<Image>();
            GameObject Child(GameObject parent, string name, float alpha)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(parent.transform, false);
                go.AddComponent<Image>().color = new Color(1, 1, 1, alpha);
                return go;
            }
            var visible = Child(root, "Visible", 1);
            Child(root, "Transparent", 0);
            Child(root, "Ignored", 1).AddComponent<OccluderIgnore2D3D>();
            Child(visible, "Grandchild", 1);
            new GameObject("Invisible", typeof(RectTransform)).transform.SetParent(root.transform, false);
            // Child index 3 is "Invisible", which has no Image but counts as a shape through this
            // component.
            root.transform.GetChild(3).gameObject.AddComponent<InvisibleUIOccluder2D3D>();
            root.SetActive(true);
            string Shapes() => string.Join(",", occluder.GetOccludingShapes().Select(r => r.name));

            // At the default depth only the root's own shape counts.
            Assert.Equal("Panel", Shapes());
            occluder.RecursiveLevels = 1;
            // At depth 1, "Transparent" is dropped for alpha 0 and "Ignored" for its marker;
            // "Grandchild" first appears at depth 2.
            Assert.Equal("Panel,Visible,Invisible", Shapes());
            occluder.RecursiveLevels = 2;
            Assert.Equal("Panel,Visible,Grandchild,Invisible", Shapes());
            root.AddComponent<CanvasGroup>().alpha = 0;
            // A CanvasGroup with alpha 0 on the root removes every shape, root included.
            Assert.Equal("", Shapes());
        }

        [Fact]
        public void LayersAndChildListsWalkTheWholeTree()
        {
            var root = new GameObject("Root");
            var group = new GameObject("Group");
            group.transform.SetParent(root.transform);
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.transform.SetParent(group.transform);
            var light = new GameObject("Light");
            light.AddComponent<Light>();
            light.transform.SetParent(root.transform);

            root.SetLayersRecursively(2);
            Assert.All(root.GetComponentsInChildren<Transform>(), t => Assert.Equal(2, t.gameObject.layer));
            // With the flag set, the list holds the root and the cube and omits "Group" and
            // "Light"; without the flag only the cube remains.
            Assert.Equal(new[] { root, part }, root.GetAllChildren(true));
            Assert.Equal(new[] { part }, root.GetAllChildren());
            Assert.Equal(new[] { light }, root.GetAllChildrenWithComponent<Light>(true));
        }
    }
}
