/*
 * On each Scene-view gizmo pass, resets local scale to one on this object and its active
 * descendants.
 */
using UnityEngine;

public class ResetChildrenScale : MonoBehaviour
{
    void OnDrawGizmos()
    {
        var trs = transform.GetComponentsInChildren<Transform>();
        foreach (var tr in trs)
        {
            tr.localScale = Vector3.one;
        }
    }
}
