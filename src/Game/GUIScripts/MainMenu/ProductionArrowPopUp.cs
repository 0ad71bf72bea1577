/*
 * Slides the element back and forth along x around startPos while it is enabled, starting the
 * Animate coroutine by name in OnEnable and stopping it by name in OnDisable.
 */
using UnityEngine;
using System.Collections;

public class ProductionArrowPopUp : GameUIElement
{
	Vector3 startPos = Vector3.zero;
	IEnumerator Animate()
	{
		Vector3 start = startPos - Vector3.right * .02f, end = startPos + Vector3.right * .02f;
		float t = 0;
		float speed = GConfig.I.productionArrowSpeed;
		while (true)
		{
			t += Time.deltaTime * speed;
			// PingPong bounces t between 0 and 1, so the position swings 0.02 either side of
			// startPos before grid alignment.
			Vector3 v = Vector3.Lerp(end, start, Mathf.PingPong(t, 1));
			this.transform.localPosition = ViewGrid.Align(v, true);
			yield return null;
		}
	}

	public void OnEnable()
	{
		StartCoroutine("Animate");
	}
	public void OnDisable()
	{
		StopCoroutine("Animate");
	}
}
