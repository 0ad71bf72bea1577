/*
 * Holds the settings for one floating pop-up: sprite, colour, start and end, spawn style, scale,
 * direction, and the callbacks together with the values paired with them. Each end is either a
 * fixed position or a transform, and each of the four constructors fills one of each pair, leaving
 * the other at its default (zero vector or null).
 */
using System;

using UnityEngine;

public class FloatParams {
    //PARAMS
    public Sprite sprite;

    public Vector3 fromPos;
    public Transform fromTr;
    public Vector3 toPos;
    public Transform toTr;
    public Color color = Color.white;

    public bool popSpawnIt;
    public bool customSpawnIt;

    public bool doPopPubbleFXs;
    public bool doPopSmall;

    public bool showBubbleSprite;

    public ScaleDefinition scaleDef;
    public bool isSmall;
    /// <summary>
    /// Senders in the manager set this to 1 or -1; how it is used lies with the pop-up.
    /// </summary>
    public int direction = 1;
    public GameElementDefinition callbackDef;

    public Action<GameElementDefinition, int> initialCallback;
    public int initialCallbackValue = 1;
    public Action<GameElementDefinition, int> halfwayCallback;
    public Action<GameElementDefinition, int> destroyCallback;
    public int destroyCallbackValue = 1;
    public bool shouldDestroy=true;
    public int callbackN = 1;

    public FloatParams(Vector3 fromPos, Vector3 toPos, Sprite sprite) {
        this.fromPos = fromPos;
        this.toPos = toPos;
        this.sprite = sprite;
    }
    public FloatParams(Vector3 fromPos, Transform toTr, Sprite sprite) {
        this.fromPos = fromPos;
        this.toTr = toTr;
        this.sprite = sprite;
    }
    public FloatParams(Transform fromTr, Vector3 toPos, Sprite sprite) {
        this.fromTr = fromTr;
        this.toPos = toPos;
        this.sprite = sprite;
    }
    public FloatParams(Transform fromTr, Transform toTr, Sprite sprite) {
        this.fromTr = fromTr;
        this.toTr = toTr;
        this.sprite = sprite;
    }

    /// <summary>
    /// A transform end takes precedence over the vector: it prints as the transform followed by its
    /// position in parentheses, otherwise the stored vector is printed.
    /// </summary>
    public override string ToString() {
        string t = "";
        t += "From ";
        if (fromTr != null) {
            t += string.Format("{0}({1})", fromTr, fromTr.position);
        } else {
            t += fromPos.ToString();
        }
        t += " To ";
        if (toTr != null) {
            t += string.Format("{0}({1})", toTr, toTr.position);
        } else {
            t += toPos.ToString();
        }
        return t;
    }
}
