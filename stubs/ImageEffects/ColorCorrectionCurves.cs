// Stand-in for Unity's standard assets image effects (UnityStandardAssets.ImageEffects): the colour-correction camera
// effect keeps its curves, saturation and gamma; nothing is drawn here.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : PostEffectsBase
    {
        public AnimationCurve redChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve greenChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve blueChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public float saturation = 1f;
        public float gamma = 1f;
        public bool updateTextures = true;

        public override bool CheckResources() => true;

        // Unity bakes the curves into lookup textures here; with nothing drawn, only the request is cleared.
        public void UpdateParameters() { updateTextures = false; }
    }
}
