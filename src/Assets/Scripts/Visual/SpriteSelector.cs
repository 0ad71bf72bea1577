/*
 * Shows the sprite at the given index, which must be within sprites.
 */
using UnityEngine;

public class SpriteSelector : MonoBehaviour {
    public Sprite[] sprites;
    public SpriteRenderer sr;

    public void Select (int index) {
        sr.sprite = sprites[index];
    }
}
