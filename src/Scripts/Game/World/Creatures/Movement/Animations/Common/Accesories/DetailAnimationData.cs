/*
 * Serializable data placing accessory details per animation: each frame sets a direction, pixel
 * offsets, mirroring and detail slot. Each entry names an animation to copy from, NONE by default,
 * and a container can point to a base container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DetailAnimationFrameData
{
    public Direction dir = Direction.E;
    public int dX;
    public int dY;
    public bool mirror;
    public DetailPos pos;
}

[Serializable]
public class DetailAnimationData
{
    public AnimChoice animChoice;
    public DetailAnimationFrameData[] frameDatas;
    public AnimChoice copyFromChoice = AnimChoice.NONE;
}

[CreateAssetMenu]
public class DetailAnimationDataContainer : ScriptableObject
{
    public DetailAnimationDataContainer baseFrom;
    public List<DetailAnimationData> datas;
}
