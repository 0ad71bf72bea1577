using UnityEngine;

// What an icon of a list shows: a sprite with a number or a text, and its tooltip. Temporary ones are removed together.
public class IconData
{
    public Sprite icon;
    public int number;
    public bool temporary;
    public string txt;
    public string tooltip;

    public IconData(Sprite icon, int number, bool temporary = false, string txt = "", string tooltip = "")
    {
        this.icon = icon;
        this.number = number;
        this.temporary = temporary;
        this.txt = txt;
        this.tooltip = tooltip;
    }
}
