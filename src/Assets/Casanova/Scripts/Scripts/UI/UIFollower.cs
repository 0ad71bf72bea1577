/*
 * Keeps a game-world object over a UI transform by converting that transform's position each
 * LateUpdate and adding a fixed offset; it disables itself once the target is gone.
 */
using UnityEngine;

public class UIFollower : AbstractVisualKeeper
{
    public Transform follwedUITr;
    private Vector3 offset;

    public void LateUpdate()
    {
        if (follwedUITr == null)
        {
            enabled = false;
            return;
        }
        transform.position = follwedUITr.position.UIWorldToGameWorld()+offset;
    }

    public void Init(Transform tr, Vector3 offset)
    {
        follwedUITr = tr;
        this.offset = offset;
        // Positions the object at once instead of waiting a frame.
        LateUpdate();
    }
}
