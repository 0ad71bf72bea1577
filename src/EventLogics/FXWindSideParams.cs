/*
 * Basic particle parameters plus the wind's source side, which defaults to east.
 */
using System;

[Serializable]
public class FXWindSideParams : FXBasicParticlesParams
{
    public Direction sourceDirection = Direction.E;
}
