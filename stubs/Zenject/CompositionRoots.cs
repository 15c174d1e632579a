// Stand-in for Zenject (dependency injection): GlobalCompositionRoot and SceneCompositionRoot.
//
// How a start uses it:
//   GlobalCompositionRoot.Instance.Install<GlobalInstaller>();   // or .Install(installerComponent)
//   SceneCompositionRoot.InjectScene(GlobalCompositionRoot.Instance.Container);  // after building a scene
// GlobalCompositionRoot.Instance is made on first use: a GameObject "GlobalCompositionRoot" marked
// DontDestroyOnLoad; its Container parents the objects it makes under it, so they outlive scenes.
// GlobalCompositionRoot.Reset() destroys it (a fresh one is made on next use).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class GlobalCompositionRoot : MonoBehaviour
    {
        static GlobalCompositionRoot s_instance;
        DiContainer m_container;

        public static GlobalCompositionRoot Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("GlobalCompositionRoot");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<GlobalCompositionRoot>();
                }
                return s_instance;
            }
        }

        public DiContainer Container
        {
            get
            {
                if (m_container == null) m_container = new DiContainer(transform);
                return m_container;
            }
        }

        /// <summary>Runs installer.InstallBindings() against Container.</summary>
        public void Install(MonoInstaller installer)
        {
            installer.Container = Container;
            installer.InstallBindings();
        }

        /// <summary>Adds a T to the root's GameObject and installs it; returns it so that its
        /// serialized fields can be read or set.</summary>
        public T Install<T>() where T : MonoInstaller
        {
            T installer = gameObject.AddComponent<T>();
            Install(installer);
            return installer;
        }

        public static void Reset()
        {
            if (s_instance != null) Destroy(s_instance.gameObject);
            s_instance = null;
        }
    }

    /// <summary>
    /// The part a scene's composition root plays: on Awake it injects every MonoBehaviour of the
    /// active scene (inactive ones too) from the global container.
    /// </summary>
    public class SceneCompositionRoot : MonoBehaviour
    {
        void Awake()
        {
            InjectScene(GlobalCompositionRoot.Instance.Container);
        }

        public static void InjectScene(DiContainer container)
        {
            InjectScene(container, SceneManager.GetActiveScene());
        }

        public static void InjectScene(DiContainer container, Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
                container.InjectGameObject(root, true, true);
        }
    }
}
