using System.Collections;
using System.Linq;
using Cat;

using UnityEngine;

/// <summary>
/// Turns each selected creature left or right. With faceMidPoint, each creature instead turns
/// toward the average X of the group.
/// </summary>
public class SetFacingMiniAnimation : AbstractMiniAnimation
{
    public bool facingLeft;
    public bool faceMidPoint;
    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;

        if (faceMidPoint)
        {
            name = "Facing_Mid";
        }
        else
        {
            if (facingLeft)
            {
                name = "Facing_Left";
            }
            else
            {
                name = "Facing_Right";
            }
        }
    }
    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        float midPoint = 0;
        if (faceMidPoint)
        {
            // Example: creatures at x=0, 2 and 4 give a midpoint of 2. The one at 4 faces left,
            // and those at 0 and 2 face right. The result is written into the facingLeft field, so
            // it persists after the step.
            midPoint = creatures.Average(x => x.transform.position.x);
        }

        foreach (var c in creatures)
        {
            if (faceMidPoint)
            {
                facingLeft = c.transform.position.x > midPoint;
            }
            c.LookLeftBool(facingLeft);

        }
        yield return null;
    }
}
