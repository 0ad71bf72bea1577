using UnityEngine;

// Sprites swapped in for a holiday version of the game
[System.Serializable]
public struct HolidaySprites
{
    public Sprite halloween;

    public Sprite Current(Sprite baseSprite)
    {
        if (GConfig.I.HolidayVersion == HolidayVersion.Halloween && halloween != null)
            return halloween;
        return baseSprite;
    }
}
