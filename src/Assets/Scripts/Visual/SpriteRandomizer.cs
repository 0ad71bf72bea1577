/*
 * Picks a random sprite from sprites on Awake, or on any later Trigger call, and optionally flips
 * it horizontally on a 0.5 roll.
 */
using UnityEngine;

public class SpriteRandomizer : MonoBehaviour {
    public Sprite[] sprites;
    public SpriteRenderer sr;
    public bool rndFlipX;

    public void Awake () {
        Trigger();
    }

    public void Trigger () {
        sr.sprite = RandomUtilities.ChooseOne(sprites);
        if (rndFlipX) {
            sr.flipX = CRandom.I.RollCosmetic(0.5f);
        }
    }
}
