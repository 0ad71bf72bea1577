/*
 * Scrolls a ScrollRect so that a given RectTransform lines up with the view's origin. The move is
 * either instant through AdvancedScrollRect or animated through ScrollRectSmoother. The required
 * position is the content position minus the target position, both in the scroll rect's local
 * space, plus Offset. Only one axis moves, chosen by worksOnX.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
[RequireComponent(typeof(ScrollRectSmoother))]
public class ScrollRectEnsureVisible : MonoBehaviour
{
	public ScrollRect _sr;

	public ScrollRectSmoother smoother;

	public Vector2 Offset;

	public bool worksOnX;
	
	/// <summary>
	/// Static, so the first computed unlocks offset is shared by every instance and reused until it
	/// is set back to zero.
	/// </summary>
	public static float saved_target_x = 0;
	
	public float TEST_UNLOCKS_SIZE = 280;
	
	/// <summary>
	/// Centres the scroll rect on the item
	/// </summary>
	public void CenterOnItem (RectTransform target, bool immediate, Transform contentTr = null, bool fixOpenUnlocks = false)
	{
		if (contentTr == null) 
			contentTr = _sr.content;

		
		
		Vector2 diff = _sr.transform.InverseTransformPoint (contentTr.position) - _sr.transform.InverseTransformPoint (target.position);
		diff += Offset;

		if (worksOnX)
		{
			if (fixOpenUnlocks)
			{
				if (saved_target_x == 0)
				{
					// Example: sibling index 3 with size 280 gives x = -(3 - 1) * 280 = -560.
					diff.x = - (target.GetSiblingIndex()-1) * TEST_UNLOCKS_SIZE;
					saved_target_x = diff.x;
				}
				else
				{
					diff.x = saved_target_x;
				}
			}
			if (immediate)
				(_sr as AdvancedScrollRect).SetAnchoredPos (new Vector2 (diff.x, _sr.content.anchoredPosition.y));
			else
				smoother.MoveAnchoredTo (new Vector2 (diff.x, _sr.content.anchoredPosition.y));
		}
		else
		{
			float area = _sr.transform.As<RectTransform> ().rect.height;
			float content = contentTr.As<RectTransform> ().rect.height;
			float rem = content - area;
			// Keeps the content between its top (0) and content height minus view height: content
			// 1000 in a 400 view allows 0 to 600.
			diff.y = Mathf.Clamp (diff.y, 0.0f, rem);

			if (immediate)
				(_sr as AdvancedScrollRect).SetAnchoredPos (new Vector2 (_sr.content.anchoredPosition.x, diff.y));
			else
				smoother.MoveAnchoredTo (new Vector2 (_sr.content.anchoredPosition.x, diff.y));
		}
	}
}
