/*
 * Holds a TextMesh reference assigned in the inspector; it has no behaviour of its own.
 */
using UnityEngine;

public class PixelPerfectText : MonoBehaviour
{
    public TextMesh textMesh;
}
