using UnityEngine;

namespace DG.Util
{
    /// <summary>
    /// The scene's one instance of T, found on first use (null when the scene has none)
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<T>();
                return instance;
            }
        }
    }
}
