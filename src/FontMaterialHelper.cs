using UnityEngine;

// The game's holder of the font materials, beside MaterialHelper (Game keeps it as fontHelper; nothing reads it yet).
public class FontMaterialHelper : MonoBehaviour
{
}
