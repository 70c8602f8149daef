using System;
using System.Linq;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ViewerRuleTests
{
    public class ServiceLocatorTests
    {
        sealed class PlainSystem : ISystem
        {
        }

        static ServiceLocator CreateDefault()
        {
            Host.Reset();
            var prefab = new GameObject("Service Locator");
            prefab.SetActive(false);
            prefab.AddComponent<ServiceLocator>();
            var systems = new GameObject("Systems");
            systems.AddComponent<SceneSetupSystem>();
            systems.transform.SetParent(prefab.transform, false);
            Host.RegisterAsset(prefab, "Service Locator");
            return ServiceLocator.Default;
        }

        [Fact]
        public void DefaultInstantiatesThePrefabOnceAndKeepsIt()
        {
            var locator = CreateDefault();

            Assert.Same(locator, ServiceLocator.Default);
            Assert.Equal("Main Service Locator", locator.name);
            Assert.Equal("DontDestroyOnLoad", locator.gameObject.scene.name);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ServiceLocator>());
        }

        [Fact]
        public void GetSystemSearchesChildrenThenExternalSystems()
        {
            var locator = CreateDefault();
            var child = locator.GetComponentInChildren<SceneSetupSystem>();
            var externalSetup = new GameObject("External Setup").AddComponent<SceneSetupSystem>();
            var externalLoader = new GameObject("External Loader").AddComponent<TriLibAssetLoader>();

            Assert.Null(locator.GetSystem<TriLibAssetLoader>());
            Assert.Null(locator.GetSystem<TriLibAssetLoader>(true));

            locator.AddExternalSystem(externalSetup);
            locator.AddExternalSystem(externalLoader);
            locator.AddExternalSystem(externalLoader);
            Assert.Same(child, locator.GetSystem<ISceneSetupSystem>());
            Assert.Same(externalLoader, locator.GetSystem<IModelAssetLoader>());
            Assert.Equal(new ISystem[] { child, externalSetup, externalLoader }, locator.GetSystems<ISystem>().ToArray());

            Assert.True(locator.RemoveExternalSystem(externalLoader));
            Assert.False(locator.RemoveExternalSystem(externalLoader));
            Assert.Null(locator.GetSystem<IModelAssetLoader>(true));
        }

        [Fact]
        public void AddSystemAddsComponentsUnderRuntimeChild()
        {
            var locator = CreateDefault();

            var loader = locator.AddSystem<TriLibAssetLoader>();
            var cad = locator.AddSystem<LKGCADAssetLoader>();

            Assert.Equal("Runtime", loader.gameObject.name);
            Assert.Same(locator.transform, loader.transform.parent);
            Assert.Same(loader.gameObject, cad.gameObject);
            Assert.Same(loader, locator.GetSystem<TriLibAssetLoader>());
            Assert.Throws<InvalidOperationException>(() => locator.AddSystem<PlainSystem>());
        }

        [Fact]
        public void GetSystemInCurrentSceneMatchesTheSystemsScene()
        {
            var locator = CreateDefault();
            Scene first = SceneManager.CreateScene("First");
            Scene second = SceneManager.CreateScene("Second");
            Scene empty = SceneManager.CreateScene("Empty");
            SceneManager.SetActiveScene(first);
            var inFirst = new GameObject("Setup First").AddComponent<SceneSetupSystem>();
            SceneManager.SetActiveScene(second);
            var inSecond = new GameObject("Setup Second").AddComponent<SceneSetupSystem>();
            locator.AddExternalSystem(new PlainSystem());
            locator.AddExternalSystem(inFirst);
            locator.AddExternalSystem(inSecond);

            Assert.Same(inSecond, locator.GetSystemInCurrentScene<ISceneSetupSystem>(second));
            Assert.Same(inFirst, locator.GetSystemInCurrentScene<ISceneSetupSystem>(first));
            Assert.Null(locator.GetSystemInCurrentScene<ISystem>(empty));
        }
    }
}
