/*
 * Applies one random index, drawn from the first selector's sprites, to every selector, so each
 * selector needs that many sprites.
 */
using UnityEngine;

public class SpriteSelectorRandomizer : MonoBehaviour {
    public SpriteSelector[] selectors;

    public void Awake () {
        int choice = CRandom.I.Int(selectors[0].sprites.Length);
        selectors.ForEach(s => s.Select(choice));
    }
}
