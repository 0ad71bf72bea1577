/*
 * Shows or hides its direct children each time it is enabled, following the demo flag.
 */
using UnityEngine;

public class ShowOnDemoEnabled : MonoBehaviour
{
    public void OnEnable()
    {
        var isDemo = GConfig.I.demoEnabled;
        foreach(Transform t in transform)
        {
            if (t == transform)
            {
                continue;
            }
            
            t.gameObject.SetActive(isDemo);
        }
    }
}
