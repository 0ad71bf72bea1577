/*
 * Swaps the sprite on a creature's shadow renderer to one of three shade sprites, or clears it,
 * based on a shade index.
 */
using UnityEngine;

public class CreatureShadow : MonoBehaviour
{
    public Sprite shade1;
    public Sprite shade2;
    public Sprite shade3;

    public SpriteRenderer sr;

    public void SetShade(int index)
    {
        // When shader optimisation is on, wave parameters are reset on the shadow object before
        // its sprite changes.
        if (Creature.OPTIMIZE_SHADERS)
        {
            MapTerrain.ApplyWaveParameters(WaveType.None, sr.gameObject, 0f);
        }

        // Index 0 removes the shadow sprite and 1 to 3 pick shade1 to shade3. Any other value
        // leaves the current sprite in place.
        switch (index)
        {
            default:
                break;
            case 0:
                sr.sprite = null;
                break;
            case 1:
                sr.sprite = shade1;
                break;
            case 2:
                sr.sprite = shade2;
                break;
            case 3:
                sr.sprite = shade3;
                break;
        }
    }
}
