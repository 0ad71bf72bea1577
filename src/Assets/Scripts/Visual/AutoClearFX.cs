/*
 * Destroys the SpecialFX on its own object delay seconds after each enable, if that component
 * exists.
 */
using UnityEngine;

public class AutoClearFX : MonoBehaviour {
    public float delay = 1;

    void OnEnable () {
        this.InvokeM(Trigger, delay);
    }

    void Trigger () {
        SpecialFX fx = GetComponent<SpecialFX>();
        if (fx != null) {
            fx.CleanDestroy();
        }
    }
}
