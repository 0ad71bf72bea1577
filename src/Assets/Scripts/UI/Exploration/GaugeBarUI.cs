/*
 * Drives a fill bar through the _Cutoff float of its image's material, where fill equals 1 minus
 * cutoff. It can also animate from one fill to another over fillPeriod seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration
{
    public class GaugeBarUI : GameUIElement
    {
        public Image barImage;
        public float fillPeriod = 0.25f;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            // creating a new material so we don't fuck up the one in the prefab 😥
            barImage.material = new Material(barImage.material);
        }

        /// <summary>
        /// t grows by deltaTime/fillPeriod each frame. At 0.25 s and 60 fps that is about 15
        /// frames. The final SetValue lands exactly on toPercent even if t overshoots 1.
        /// </summary>
        public IEnumerator CompleteFromTo(float fromPercent, float toPercent)
        {
            SetValue(fromPercent);
            var period = fillPeriod;

            var t = 0f;
            while (t < 1)
            {
                t += Time.deltaTime / period;
                SetValue(Mathf.Lerp(fromPercent, toPercent, t));
                yield return null;
            }

            SetValue(toPercent);
        }

        /// <summary>
        /// Re-creates the material copy when it is missing, for example if this runs before Awake.
        /// </summary>
        public void SetValue(float v)
        {
            if (barImage.material == null)
            {
                Init();
            }

            // A fill of 0.3 writes a cutoff of 0.7.
            barImage.material.SetFloat("_Cutoff", 1f - v);
        }

        public float GetValue()
        {
            return 1f - barImage.material.GetFloat("_Cutoff");
        }
    }
}
