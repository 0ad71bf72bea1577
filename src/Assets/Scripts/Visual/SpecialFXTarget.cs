/*
 * Places an effect at this object's position once and keeps only the latest one, for ClearFXs to
 * destroy.
 */
using UnityEngine;

public class SpecialFXTarget : MonoBehaviour {
    SpecialFX fx;

    public void AddFX (SpecialFX fx) {
        this.fx = fx;
        fx.transform.position = transform.position;
    }

    public void ClearFXs (bool instant) {
        if (fx != null) {
            fx.CleanDestroy(instant);
        }
    }
}
