/*
 * Offsets chin details one unit vertically, as hair does, and keeps hair's depth offset.
 */
using UnityEngine;

public class ChinAnimation : HairAnimation
{
    protected override int y_offset => -1;
}
