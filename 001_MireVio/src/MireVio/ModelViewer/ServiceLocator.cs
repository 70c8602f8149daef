/*
 * Keeps a registry of systems made of components under the locator's hierarchy plus externally
 * registered ISystem objects. Default loads the "Service Locator" prefab from Resources on first
 * access, keeps it across scene loads and runs a bootstrapper found by reflection, passing it the
 * locator. Lookups check child components before external systems.
 */
namespace MireVio.ModelViewer {
  using System;
  using System.Reflection;
  using UnityEngine;
  using UnityEngine.SceneManagement;
  using System.Collections.Generic;
  using System.Linq;

  public class ServiceLocator : MonoBehaviour {
    private static ServiceLocator @default;
    /// <summary>
    /// Set once quit begins, so Default stops creating a new locator during shutdown.
    /// </summary>
    private static bool onQuitPassed = false;

    public static ServiceLocator Default {
      get {
        if(@default == null && !onQuitPassed) {
          var prefab = Resources.Load<ServiceLocator>("Service Locator");
          if(prefab != null) {
            @default = Instantiate(prefab);
            @default.name = "Main Service Locator";
            DontDestroyOnLoad(@default.gameObject);
            @default.InvokeBootstrappers();
          } else {
            UnityEngine.Debug.LogError("Failed to find the Service Locator prefab under resources!");
          }
        }

        return @default;
      }
    }

    private List<ISystem> externalSystems = new List<ISystem>();
    private GameObject runtimeSystems;

    // =======================================================================================================
    // Unity API

    private void Awake() {
      // Any locator that wakes, including one placed in a scene, becomes the default.
      @default = this;
    }

    private void OnApplicationQuit() {
      onQuitPassed = true;
    }

    /// <summary>
    /// Matches on the simple type name and rescans all loaded assemblies on every call.
    /// </summary>
    public static bool IsPluginActive(string name) {
      foreach(var type in GetAllBootstrapperClasses()) {
        if(type.Name == name) {
          return true;
        }
      }
      return false;
    }

    internal static IEnumerable<Type> GetAllBootstrapperClasses() {
      var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach(var type in allAssemblies.SelectMany((a) => a.GetTypes())) {
        // IsAssignableFrom also holds for the interface itself, so it is yielded along with
        // implementing types.
        if(typeof(IModelViewerBootstrapper).IsAssignableFrom(type)) {
          yield return type;
        }
      }
    }

    private void InvokeBootstrappers() {
      foreach(var type in GetAllBootstrapperClasses()) {
        var constructor = type.GetConstructor(new Type[] { });
        if(constructor != null) {
          var instance = (IModelViewerBootstrapper)constructor.Invoke(new object[] { });
          if(instance != null) {
            instance.Bootstrap(this);
            // Only the first type that yields an instance is bootstrapped; the rest are skipped.
            return;
          }
        }
      }
    }

    public T GetSystem<T>(bool optional = false) where T : class, ISystem {
      // Unity's overloaded equality reports a destroyed locator as null, as when it is accessed
      // during quit.
      if(this == null) { //On quit unity stub null on access
        return null;
      }
      var system = GetComponentInChildren<T>();
      if(system == null) {
        // Search external systems too!
        foreach(var s in externalSystems) {
          if(s is T external) {
            system = external;
            break;
          }
        }
      }
      // A required system that isn't found is logged, but null is still returned.
      if(system == null && !optional) {
        Debug.LogError(@$"Failed to find system of type: {typeof(T).Name}!");
      }
      return system;
    }

    /// <summary>
    /// Lazily yields child components first, then matching external systems in registration order.
    /// </summary>
    public IEnumerable<T> GetSystems<T>() where T : class, ISystem {
      if(this == null) { //On quit unity stub null on access
        yield break;
      }

      foreach(var system in GetComponentsInChildren<T>()) {
        yield return system;
      }

      foreach(var s in externalSystems) {
        if(s is T external) {
          yield return external;
        }
      }
    }

    public T AddSystem<T>() where T : class, ISystem {
      if(!typeof(Component).IsAssignableFrom(typeof(T))) {
        throw new InvalidOperationException("The system must inherit from Component.");
      }
      // Runtime-added systems share one child object, so GetSystem finds them as children.
      if(runtimeSystems == null) {
        runtimeSystems = new GameObject("Runtime");
        runtimeSystems.transform.SetParent(transform, false);
      }
      return runtimeSystems.AddComponent(typeof(T)) as T;
    }

    public void AddExternalSystem<T>(T system) where T : class, ISystem {
      // Duplicates are ignored; RemoveExternalSystem reports whether the system was present.
      if(!externalSystems.Contains(system)) {
        externalSystems.Add(system);
      }
    }

    public bool RemoveExternalSystem<T>(T system) where T : class, ISystem {
      return externalSystems.Remove(system);
    }
  }
}
