/*
 * Material and count read by FXSprites to set emission and rendering.
 */
using System;
using UnityEngine;

[Serializable]
public class FXSpritesParams : EventLogicParams
{
    public Material spriteMaterial;
    public int number;


}
