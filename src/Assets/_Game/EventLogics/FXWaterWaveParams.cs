/*
 * Wave peak height for the move curve, and whether the whale appears.
 */
using System;

[Serializable]
public class FXWaterWaveParams : EventLogicParams
{
    public int maxHeight;
    public bool withWhale;
}
