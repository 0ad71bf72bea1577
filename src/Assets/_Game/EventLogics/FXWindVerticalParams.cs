/*
 * Settings holding a source direction, a material and two colours that default to white.
 */
using System;
using UnityEngine;

[Serializable]
public class FXWindVerticalParams : EventLogicParams
{
    public Direction sourceDirection;
    public Material material;
    public Color color1 = Color.white;
    public Color color2 = Color.white;
}
