/*
 * Spawn depth levels relative to a border, and the four sides a spawn can come from.
 */
using UnityEngine;

    public enum SpawnLevel
    {
        INNER_BORDER,
        OUTER_BORDER,
        OUTSIDE,
        HIDDEN,
        INSIDE
    }

    public enum SpawnPosition
    {
        TOP,
        LEFT,
        BOTTOM,
        RIGHT
    }
