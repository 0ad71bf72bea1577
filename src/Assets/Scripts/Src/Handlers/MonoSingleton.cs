using System;
using UnityEngine;

[DefaultExecutionOrder(-2000)]
public class MonoSingleton : MonoBehaviour {}

[DefaultExecutionOrder(-2000)]
public class MonoSingleton<T> : MonoSingleton
    where T : MonoBehaviour
{
    public static T II => _instance.r;

    protected static Ref<T> _instance;

    public void Awake()
    {
        if (_instance.isNull)
            _instance.Set(gameObject.GetComponent<T>());
    }

    private void OnDestroy()
    {
        applicationIsQuitting = true;
    }

    public static void ForceInstance(T _newInstance)
    {
        _instance.Set(_newInstance);
    }
    
    public static T I {
        get {
            // Check to see if we're about to be destroyed.
            if (applicationIsQuitting) {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
                                 "' already destroyed on application quit." +
                                 " Won't create again - returning null.");
                return null;
            }
 
            lock(_lock)
            {
                if (_instance.isNull)
                {
                    var sot = FindObjectOfType(typeof(T)) as T;
                    _instance.Set(sot);

                    // With duplicates the error is logged and the first one found is kept; with
                    // none, the reference stays null and the next check throws.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Something went really wrong " +
                                       " - there should never be more than 1 singleton!" +
                                       " Reopening the scene might fix it.");
                        return _instance.reference;
                    }

                    if (_instance.reference == null) {
                        throw new Exception(string.Format("[Singleton] An instance of {0} is needed in the scene but was not found!", typeof(T)));
                    }

                    return _instance.reference;
                }
                else
                {
                    return _instance.reference;
                }
            }
        }
    }

    private static object _lock = new object();
    private static bool applicationIsQuitting = false;
}
