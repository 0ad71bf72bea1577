/*
 * Context-menu actions that scale newPixelPos by 0.015625 on x and y, keeping the current z, so
 * (64, 32) becomes (1, 0.5). AlignCurrentPos instead snaps the local position with ViewGrid.Align.
 */
using UnityEngine;

public class TransformPixelPerfectUtilities : MonoBehaviour
{
    public Vector3 newPixelPos;

    [ContextMenu("Apply New World Pos")]
    public void ApplyWorldPos()
    {
        transform.position = new Vector3(newPixelPos.x * 0.015625f, newPixelPos.y * 0.015625f, transform.position.z);
    }
    [ContextMenu("Apply New Local Pos")]
    public void ApplyLocalPos()
    {
        transform.localPosition = new Vector3(newPixelPos.x * 0.015625f, newPixelPos.y * 0.015625f, transform.localPosition.z);
    }
    [ContextMenu("Align Current Pos")]
    public void AlignCurrentPos()
    {
        transform.localPosition = ViewGrid.Align(transform.localPosition);
    }
}
