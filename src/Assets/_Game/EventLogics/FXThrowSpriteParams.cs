/*
 * Chooses endpoints by index into creatures or targets, the sprite source, and arc timing; the
 * 0.25 s and 0.05 defaults match FXThrowSprite's.
 */
using System;
using UnityEngine;

[Serializable]
public class FXThrowSpriteParams : FXBasicParticlesParams
{
    public bool fromIsCreatures = true;
    public bool toIsCreatures = true;
    public int fromTargetIndex;
    public int toTargetIndex;
    public bool toSharedTarget;
    public bool usePipHeldResource;
    public Sprite useSprite;

    public int offsetY;

    public float period = 0.25f;
    public float height = 0.05f;
}
