using System;
using UnityEngine;

public enum ParametericLogicID
{
    None = 0,
    NoLimitOfChildrenPerHouse = 1, //parameter amount / number is ignored
    NoLimitOfCreaturesPerTile = 2, //parameter amount / number is ignored
    IncreasedDeadSickness = 3, //change will be "increased multiplier"
    IncreasedDeadFear = 4, //change will be "increased multiplier" 

    EffectPower_Mini = 5, //multiplies bad & good effects Multiutple
    EffectPower_Bad = 6, //parameter "Number" is how many lvls it changes
    EffectPower_Good=7, //parameter "Number" is how many lvls it changes

    ApocalypseCrops=8,
    Bonus_Heat_Dwellings = 9, //changes amount for calculations
    EmptySpaces = 10, //changes amount for calculations NEW BUILDING
    OvercapBonus = 11,
    Prayers=12,
    TasksReducedCost = 13,
    Gambler=14,

    DoubleCures = 15, //changes amount for calculations
    Dismantle_Free = 16, //changes amount for calculations
    MoreRandom = 17, //parameter amount sets a range (based on original) between -Range and +Range / Number is ignored
    NoRandom = 18, //parameter / number is ignored
    LowPop = 19, //parameter amount sets "size section" / number is "jump number"
}
