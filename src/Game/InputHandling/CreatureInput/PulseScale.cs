/*
 * Loops the inherited ScaleCO on the sprite's transform with the configured period, scales and
 * curve, passing UpdateScaleMat as its callback so the material's _Scale follows. Awake sets the
 * starting scale, and OnEnable starts the loop.
 */
using System.Collections;
using UnityEngine;

public class PulseScale : GameVisualElement
{
	public float period;
	public float fromScale;
	public float toScale;
	public AnimationCurve curve;
	public SpriteRenderer image;

	public void Awake()
	{
		this.image.transform.localScale = Vector3.one * this.fromScale;
		this.UpdateScaleMat(0f);
	}
	public void OnEnable()
	{
		StartCoroutine(this.KeepScalingCO());
	}

	private IEnumerator KeepScalingCO()
	{
		while (true)
		{
			yield return this.ScaleCO(this.image.transform, this.period, this.fromScale, this.toScale, this.UpdateScaleMat, this.curve);
		}
	}

	private void UpdateScaleMat(float v)
	{
		// v = 0 gives fromScale and v = 1 gives toScale.
		float scale = Mathf.Lerp(this.fromScale, this.toScale, v);
		this.image.material.SetFloat("_Scale", scale);
	}
}
