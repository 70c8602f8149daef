// Stand-in of the engine's scenes (the engine is not available here). Several scenes may be loaded
// at once; new root objects go into the active scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public string name
        {
            get { return Host.SceneName(handle); }
        }

        public bool IsValid()
        {
            return Host.SceneName(handle) != null;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handle == b.handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handle != b.handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.handle == handle;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        public static Scene CreateScene(string sceneName)
        {
            return new Scene(Host.NewScene(sceneName));
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                return false;
            }
            Host.activeScene = scene.handle;
            return true;
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Host.activeScene);
        }
    }
}
