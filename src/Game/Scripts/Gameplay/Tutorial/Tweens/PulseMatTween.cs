/*
 * Switches every image between a pulse material and the material images[0] had at Awake: a percent
 * up to 0.5 shows pulseMat, and a percent above 0.5 restores that starting material.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseMatTween : TweenBehaviour {
    public Image[] images;
    public Material pulseMat;
    private Material startMat;

    public void Awake() {
        startMat = images[0].material;
    }

    public override void Apply(float percent, float t) {
        images.ForEach(i => {
            i.material = percent > 0.5f ? startMat : pulseMat;
        });
    }

    public override void Rewind() {
    }
}
