/*
 * Sign factor for FXTyphoon: 1 keeps the prefab layout, and -1 mirrors it.
 */
using System;

[Serializable]
public class FXTyphoonParams : FXBasicParticlesParams
{
    public int toDirection = 1;
}
