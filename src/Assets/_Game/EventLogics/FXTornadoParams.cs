/*
 * Basic particle parameters plus a tornado size that defaults to 1.
 */
using System;

[Serializable]
public class FXTornadoParams : FXBasicParticlesParams
{
    public int tornadoSize = 1;
}
