/*
 * Unlock message kinds, and a serializable bundle of a back-panel sprite with top and bottom
 * background colors.
 */
using UnityEngine;
using System;

public enum UnlockMessageType
{
    Unlocked, Unseal,
    Research, Reveal,
    Mastery
}

[Serializable]
public struct UnlockGraphicsData
{
    public Sprite backPanelSprite;
    public Color botBgColor;
    public Color topBgColor;
}
