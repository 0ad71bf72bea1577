/*
 * Shares one scene component that holds prefab references and instantiates them; it is found by
 * scene search unless Initialise registers it first.
 */
using UnityEngine;

public class PrefabsHelper : MonoBehaviour
{
    static PrefabsHelper instance;
    public static PrefabsHelper I
    {
        get
        {
            // The scene is searched only while nothing is cached, and the result is null if no
            // such component exists.
            if (instance == null)
            {
                instance = FindObjectOfType<PrefabsHelper>();
            }
            return instance;
        }
    }

    public GameObject planningInfoPrefab;

    public void Initialise()
    {
        instance = this;
    }

    public GameObject InstantiatePrefab(GameObject prefab)
    {
        return Instantiate(prefab);
    }
}
