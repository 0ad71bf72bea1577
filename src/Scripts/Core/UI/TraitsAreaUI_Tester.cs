/*
 * Test harness that clones the child TraitsAreaUI template once per test building and fills each
 * clone with that building's traits.
 */
using UnityEngine;
using UnityEngine.UI;

public class TraitsAreaUI_Tester : MonoBehaviour
{
    public BuildingDefinition[] testBuildings;

    void Awake()
    {
        TraitsAreaUI baseObj = GetComponentInChildren<TraitsAreaUI>();
        foreach (var bt in testBuildings)
        {
            var obj = baseObj.Clone();
            obj.AssignTraits(bt.AllTraits.r);
            obj.CheckShow();
        }
        
        // The template is hidden after cloning, so only the filled copies stay visible.
        baseObj.SetActive(false);
        // The layout group is turned off now and back on after 0.01 seconds through Invoke, so it
        // rebuilds once the clones exist.
        GetComponent<VerticalLayoutGroup>().enabled = false;
        Invoke(nameof(RefreshLayout), 0.01f);
    }

    void RefreshLayout()
    {
        GetComponent<VerticalLayoutGroup>().enabled = true;
    }
}
