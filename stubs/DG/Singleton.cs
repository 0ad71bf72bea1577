// Stand-in for the DG bug-report tool's DG.Util.Singleton<T>: the one component of type T in the scene, made on a new
// GameObject the first time it is asked for if the scene has none.
using UnityEngine;

namespace DG.Util
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>();
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }
}
