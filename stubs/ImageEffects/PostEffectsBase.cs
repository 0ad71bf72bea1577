// Stand-in for Unity's standard assets image effects (UnityStandardAssets.ImageEffects): the base of camera effects.
// It makes the material an effect asks for from its shader; nothing is drawn here.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        public virtual bool CheckResources()
        {
            Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
            return true;
        }

        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (!s)
            {
                Debug.Log("Missing shader in " + ToString());
                enabled = false;
                return null;
            }
            if (m2Create && m2Create.shader == s) return m2Create;
            return new Material(s) { hideFlags = HideFlags.DontSave };
        }
    }
}
