/*
 * Gives each seagull a random speed between 0.5 and 2, which sets both its upward drift and its
 * wing-flap rate. While the bird is above y = -8, it is pushed down every frame.
 */
using System.Collections;
using UnityEngine;

public class Seagull : MonoBehaviour
{
    public ConstrainedWander constrainedWander;

    private float flightSpeed;

    private void Start()
    {
        constrainedWander = GetComponent<ConstrainedWander>();
        SpriteSwapAnimation componentInChildren = GetComponentInChildren<SpriteSwapAnimation>();
        flightSpeed = CRandom.I.Float(0.5f, 2f, false);
        // For example, a speed of 1.6 rounds to 2, which gives 4 frames per second.
        componentInChildren.framesPerSecond = Mathf.RoundToInt(flightSpeed) + 2;
        constrainedWander.addedVelocity = Vector3.up * flightSpeed * 1f;
        StartCoroutine(CheckLimitsCO());
    }

    private IEnumerator CheckLimitsCO()
    {
        while (true)
        {
            if (base.transform.position.y > -8f)
            {
                // The push is applied on every frame spent above the limit, not just once.
                constrainedWander.AddToSmoothPos(Vector3.down * 80f);
            }
            yield return null;
        }
    }
}
