/*
 * Single flag telling FXThunderStrike whether to enable random positioning.
 */
using System;

[Serializable]
public class FXThunderStrikeParams : EventLogicParams
{
    public bool randomPosition;
}
