using UnityEngine;

namespace BRIBERO
{
    /// <summary>
    /// Gives one shared component of type T. Instance returns the live one in the loaded scenes
    /// or, when there is none, creates it on a new GameObject named after T. Either way the
    /// object is kept across scene loads. A destroyed instance compares equal to null, so the
    /// next read finds or creates another.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // A subclass of T also counts, so Singleton<Time> finds a GalvodorTime.
                    s_instance = FindObjectOfType<T>();

                    if (s_instance == null)
                    {
                        GameObject singleton = new GameObject(typeof(T).Name);
                        s_instance = singleton.AddComponent<T>();
                    }

                    DontDestroyOnLoad(s_instance.gameObject);
                }

                return s_instance;
            }
        }
    }
}
