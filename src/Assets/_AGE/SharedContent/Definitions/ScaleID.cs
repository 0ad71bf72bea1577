using UnityEngine;


public enum ScaleID
{
    //Legacy naming from previous system. Untouched to limit risk of errors.
    Health = 1, //Prosperity internally 
    Serenity = 2, //Harmony internally
    Heat = 3, //Solar internally
    Cold = 4, //Frost internally
    Nature = 5 //Wilderness internally
}
