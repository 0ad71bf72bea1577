/*
 * Eight prediction kinds, with implicit values starting from Risk at 0.
 */
using UnityEngine;


public enum PredictionType
{
    Risk,
    Destiny,
    Boss,
    Minor,
    Circumstantial,
    Apocalyptic,
    ApocalypticMini,
    Omen
}
