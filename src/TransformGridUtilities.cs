/*
 * Context-menu actions that scale newGridPos by 1.0625 on x and 0.78125 on y, keeping z. For
 * example, (2, 4) becomes (2.125, 3.125).
 */
using UnityEngine;

public class TransformGridUtilities : MonoBehaviour
{
    public Vector3 newGridPos;

    [ContextMenu("Apply World Pos")]
    public void ApplyWorldPos()
    {
        transform.position = new Vector3(newGridPos.x * 1.0625f, newGridPos.y * 0.78125f, transform.position.z);
    }
    [ContextMenu("Apply Local Pos")]
    public void ApplyLocalPos()
    {
        transform.localPosition = new Vector3(newGridPos.x * 1.0625f, newGridPos.y * 0.78125f, transform.localPosition.z);
    }
}
