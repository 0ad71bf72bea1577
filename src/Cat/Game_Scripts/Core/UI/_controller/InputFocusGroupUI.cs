/*
 * This variant is for UI targets. It sets the cursor directly in UI space, re-syncs the software
 * analog mouse after each step, and aims at a point shifted sideways from the target rect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InputFocusGroupUI<T> : InputFocusGroup<T> where T : MonoBehaviour
{
	protected override void SetCursorPos(T target)
	{
		Game.I.cursorGui.SetPos(TargetPos(target));
		Game.I.cursorGui.UpdateSoftwareAnalogMousePositionWhereCursorIs();
	}

	protected override void LerpPos(T target)
	{
		isLerping = true;
		var startPos = Game.I.cursorGui.transform.position;

		// A coroutine cannot start on an inactive object, so in that case the cursor jumps
		// instead.
		if (isActiveAndEnabled)
		{
			StartCoroutine(LerpPosCO(startPos, target));
		}
		else
		{
			SetCursorPos(target);
			isLerping = false;
		}
	}

	private IEnumerator LerpPosCO(Vector3 startPos, T target) {
		yield return Game.I.cursorGui.ActionCO(v => {
				Game.I.cursorGui.SetPos(v);
				Game.I.cursorGui.UpdateSoftwareAnalogMousePositionWhereCursorIs();
			},
			0.1f, startPos, () => TargetPos(target));
		isLerping = false;
	}

	private Vector3 TargetPos(T target)
	{
		RectTransform targetRect = target.GetComponent<RectTransform>();
		if (targetRect != null)
		{
			// The aim point is sizeDelta.x / 2 minus 10 screen units right of the rect's position,
			// so a 200-wide rect gives 90.
			var ofs = UIUtils.uiCamera.WorldToScreenPoint(targetRect.position) + new Vector3(targetRect.sizeDelta.x / 2f - 10,0);
			return UIUtils.uiCamera.ScreenToWorldPoint(ofs);
		}

		return target.transform.position;
	}
}
