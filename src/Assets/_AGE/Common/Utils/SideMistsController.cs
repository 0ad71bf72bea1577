using System;
using UnityEngine;

/// <summary>
/// The mists at the left and right sides of the world: their sprites (a set per type, or custom ones), their colour,
/// and how far they come in (forward, back or hidden), towards which they glide.
/// </summary>
public class SideMistsController : MonoBehaviour
{
    public enum SideMistsType
    {
        Default,
        Apocalypse,
        Custom
    }

    [Serializable]
    public class SideMistsData
    {
        public Sprite leftSprite;
        public Sprite rightSprite;
    }

    public SpriteRenderer leftMist;
    public SpriteRenderer rightMist;
    public SideMistsData defaultMists;
    public SideMistsData apocalypseMists;

    [Header("Distance of each mist from the middle")]
    public float forwardDistance = 8f;
    public float backDistance = 11f;
    public float hiddenDistance = 16f;
    public float moveSpeed = 4f;

    [NonSerialized] private SideMistsPosition position = SideMistsPosition.Back;

    public SideMistsPosition Position => position;

    public void SetSprites(SideMistsType type)
    {
        SetSprites(type == SideMistsType.Apocalypse ? apocalypseMists : defaultMists);
    }

    public void SetSprites(SideMistsData data)
    {
        if (data == null) return;
        leftMist.sprite = data.leftSprite;
        rightMist.sprite = data.rightSprite;
    }

    public void SetSpriteColors(Color color)
    {
        leftMist.color = color;
        rightMist.color = color;
    }

    public void MoveForward() => position = SideMistsPosition.Forward;
    public void MoveBack() => position = SideMistsPosition.Back;
    public void MoveHidden() => position = SideMistsPosition.Hidden;

    /// <summary> Back to the game's usual mists: default sprites, white, back at their place at once. </summary>
    public void ResetGameState()
    {
        SetSprites(SideMistsType.Default);
        SetSpriteColors(Color.white);
        MoveBack();
        Place(leftMist.transform, -backDistance, float.MaxValue);
        Place(rightMist.transform, backDistance, float.MaxValue);
    }

    private float TargetDistance
    {
        get
        {
            switch (position)
            {
                case SideMistsPosition.Forward: return forwardDistance;
                case SideMistsPosition.Hidden: return hiddenDistance;
                default: return backDistance;
            }
        }
    }

    private void Update()
    {
        float step = moveSpeed * Time.deltaTime;
        Place(leftMist.transform, -TargetDistance, step);
        Place(rightMist.transform, TargetDistance, step);
    }

    private static void Place(Transform t, float x, float maxStep)
    {
        Vector3 p = t.localPosition;
        p.x = Mathf.MoveTowards(p.x, x, maxStep);
        t.localPosition = p;
    }
}
