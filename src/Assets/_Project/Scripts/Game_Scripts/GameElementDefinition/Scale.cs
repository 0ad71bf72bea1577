/*
 * Serializable pairing of a scale definition with an integer bonus.
 */
using System;

[Serializable]
public class ScaleBonus
{
    public ScaleDefinition scale;
    public int bonus;
}
