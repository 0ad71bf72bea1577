/*
 * Selection grid shape codes, and a struct that holds a selection's target text, a plural flag and
 * a number.
 */
using UnityEngine;

/// <summary>
/// Shape codes take implicit values 0 to 23 in declaration order.
/// </summary>
public enum SelectionGridTypeEnum
{
    X,
    S,
    LR,
    U,
    D,
    UD,
    X_Self,
    slf,
    Diagonal,
    LineH,
    LineV,
    L,
    R,
    TrisH,
    TrisV,
    X_All,
    G,
    Man2,
    Man1,
    Man3,
    Man4,
    Plus,
    Cross,
    Repetidas
}

public struct SelectionResult
{
    public string TargetsText;
    public bool IsPlural;
    public int Number;
}
