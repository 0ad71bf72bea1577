/*
 * Moves a controller cursor between child components of type T in place of pointer input.
 * StartFocusing stops every registered group, rebuilds the button list and picks a start button.
 * Update then reads directional input, asks RetrieveNeighs for eight neighbours of the current
 * button and calls FocusOn for the pressed direction. FocusOn sends pointer exit and enter events,
 * moves the cursor and can scroll a connected ScrollRect. Groups share state through
 * FocusGroupStatics and the static isLerping flag, and nothing moves while the mouse is the
 * current input system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFocusGroup<T> : InputFocusGroupNonGeneric where T : MonoBehaviour {
	public bool GatherInactiveItems = true;

	public bool KeepLastButton = true;

	[Header("Options 2")] public bool ConsiderDisabledItems = false;
	public bool ConsiderInactiveItems = false;

	public bool AutoClickOnSelection = false;
	public bool ForceTeleport = false;
	public bool ImmediateCentering = false;

	public CloseMessageMenuButton CloseButton;

	public T DefaultBtn;

	/// <summary>
	/// These weights penalise off-axis distance when RetrieveNeighs ranks neighbours, so larger
	/// values favour buttons lying straight along the pressed direction.
	/// </summary>
	public float sideWeightX = 5;

	public float sideWeightY = 5;

	private float scrollSpeed = 0.1f;

	[Tooltip("The scroll axis will move this scroll rect up and down.")]
	public ScrollRect connectedScrollRect;

	private List<T> btns;

	private T currentBtn;

	private bool digitalTriggered = false;

	private float digitalThresholdH = 0f;

	private float digitalThresholdV = 0f;

	/// <summary>
	/// This flag is static, so one flag is shared by every group. It is set while a cursor lerp
	/// runs and cleared when the lerp ends.
	/// </summary>
	public static bool isLerping = true;

	private float keepPressedTime = 0;

	private bool keepPressedEntered = false;

	private float keepPressedThreshold = 0.35f;
	private float keepPressedDelay = 0.2f;
	/// <summary>
	/// FocusOn sets this and a moving mouse clears it. While it is set, Update snaps the cursor to
	/// the current button every frame.
	/// </summary>
	private bool focusControlsCursor;

	/// <summary>
	/// One shared event, built from EventSystem.current when the type is first initialised, is
	/// passed to ScrollRect.OnScroll whenever the scroll axis is used.
	/// </summary>
	private static PointerEventData fakeEventData = new PointerEventData(EventSystem.current);

	public RecyclingListView connectedRecyclingListView;

	public List<T> Buttons => btns;

	/// <summary>
	/// The group starts unfocused and registers itself, so a StartFocusing call on any group can
	/// stop this one.
	/// </summary>
	public void Awake() {
		StopFocusing();

		FocusGroupStatics.AllGroups.Add(this);
	}

	public T Current {
		get => currentBtn;
		set => currentBtn = value;
	}

	public void UnsetCurrent() {
		currentBtn = null;
	}

	public override void StartFocusing() {
		StartFocusing(null);
	}

	/// <summary>
	/// The button is picked in this order: the argument; the last button, if KeepLastButton is set
	/// and it is still active and enabled; DefaultBtn; then the first list entry passing the
	/// inactive and disabled filters. While the unlock menu is opening, its first locked entry
	/// overrides all of these if it is a T.
	/// </summary>
	public void StartFocusing(T btn) {
		StaticInput.lastFocusGroup = this;

		if (DConfig.I.verboseInput) {
			Cat.Debug.LogError("SET LAST FOCUS GROUP: " + name);
		}

		// The group and action set are recorded before the mouse check, so in mouse mode the group
		// is still remembered but no button is touched.
		StaticInput.SwitchToActionSetHandle(ActionHandle);

		if (StaticInput.CurrentInputSystem == InputSystem.Mouse)
			return;


		Game.I.cursorGui.Show();

		if (!FocusGroupStatics.AllGroups.Contains(this)) {
			FocusGroupStatics.AllGroups.Add(this);
		}

		// Every registered group is stopped, this one included, before this one is re-enabled
		// below.
		for (int i = 0; i < FocusGroupStatics.AllGroups.Count; ++i) {
			FocusGroupStatics.AllGroups[i].StopFocusing();
		}


		RefreshButtons();

		if (btn == null) {
			if (KeepLastButton && currentBtn != null && currentBtn.isActiveAndEnabled)
				btn = currentBtn;
			else if (DefaultBtn != null)
				btn = DefaultBtn;
			else
				btn = btns.FirstOrDefault(x => x != null &&
				                               (ConsiderInactiveItems || x.gameObject.activeInHierarchy) &&
				                               (ConsiderDisabledItems || x.enabled));
		}

		if (UnlocksMenu.IS_OPENING_UNLOCK_MENU) {
			var firstLockedDClassUi =
				UnlocksMenu.firstLockedPlaceholder_TARGET_MECHANIC.uiRef.reference as T;
			if (firstLockedDClassUi != null) {
				btn = firstLockedDClassUi;
			}
		}

		enabled = true;

		FocusGroupStatics.CurrentlyFocused = this;

		// With no button at all the group stays enabled and marked as focused. During play time,
		// focus falls back to the building grid.
		if (btn == null) {

			Cat.Debug.LogError("NO BUTTON FOUND AT ALL TO FOCUS ON!");
			if (Game.I.gamePhase == Game.GamePhase.PLAY_TIME) {
				Cat.Debug.LogError("FALLBACK TO GRID");
				Game.I.BuildingPlacementHandler.Focus(null);
			}

			return;
		}

		if (CloseButton != null) {
			Debug.LogError("FOCUS ON CLOSE BUTTON FOR "+CloseButton.message.name);
			CloseButton.ControllerFocused = true;
		}


		FocusOn(btn);
	}

	public void RefreshButtons() {
		if (btns == null) {
			btns = new List<T>();
		} else {
			btns.Clear();
		}

		var btns_comp = GetComponentsInChildren<T>(GatherInactiveItems);

		foreach (var c in btns_comp) {
			if (ConsiderDisabledItems || c.enabled) {
				if (ConsiderInList(c))
					btns.Add(c);
			}
		}

	}

	protected virtual bool ConsiderInList(T item) {
		return true;
	}

	/// <summary>
	/// Only the first focus or ForceTeleport makes the cursor jump, and later moves lerp. The old
	/// button gets pointer-exit before currentBtn changes, and the new one gets pointer-enter after
	/// any scrolling.
	/// </summary>
	private void FocusOn(T btn, bool _manualFocus = false) {
		if (StaticInput.CurrentInputSystem == InputSystem.Mouse)
			return;

		focusControlsCursor = true;
		InputFocusGroupNonGeneric.manualFocus = _manualFocus;
		bool initFocus = currentBtn == null;
		Exit(currentBtn);
		currentBtn = btn;
		if (initFocus || ForceTeleport) {
			SetCursorPos(currentBtn);
		} else {
			LerpPos(currentBtn);
		}

		// Finding a connected ScrollRect here. 
		if (btn is OptionUI) {
			connectedScrollRect = btn.gameObject.GetComponentInParent<ScrollRect>();
		}

		if (btn is ResourcePopUpPool) {
			connectedScrollRect = btn.gameObject.GetComponentInParent<ScrollRect>();
		}

		// Centering consumes the unlock-menu flag, so only the first focus after opening that menu
		// passes true. It also resets the saved horizontal target.
		if (connectedScrollRect != null) {
			var ensureVisible = connectedScrollRect.GetComponent<ScrollRectEnsureVisible>();
			if (ensureVisible != null) {
				ensureVisible.CenterOnItem(currentBtn.transform as RectTransform, ImmediateCentering, null, UnlocksMenu.IS_OPENING_UNLOCK_MENU);
				UnlocksMenu.IS_OPENING_UNLOCK_MENU = false;
				ScrollRectEnsureVisible.saved_target_x = 0;
			}
		}

		Enter(currentBtn);

		if (DConfig.I.verboseInput) {
			Debug.LogError($"Focusing on {btn}", btn.gameObject);
		}

		if (AutoClickOnSelection) { Click(); }

		// Focus on a research-tree entry while the tree is neither open nor appearing is handed to
		// the grid, after Enter and any auto click have already run.
		if (btn is ResearchTreeInfoHover && !Game.I.researchTree.IsOpen && !Game.I.researchTree.IsAppearing) {
			Cat.Debug.LogError("Trying to focus on research tree instance but it is closed - FALLBACK TO GRID");
			Game.I.BuildingPlacementHandler.Focus(null);
		}
	}

	/// <summary>
	/// The cursor position goes through uiCamera to screen space and back out through worldCamera,
	/// then is lerped toward the target's world position.
	/// </summary>
	protected virtual void LerpPos(T target) {
		var startPos = Game.I.cursorGui.transform.position;
		startPos = UIUtils.uiCamera.WorldToScreenPoint(startPos);
		startPos = UIUtils.worldCamera.ScreenToWorldPoint(startPos);

		isLerping = true;

		StartCoroutine(LerpPosCO(startPos, target));
	}

	/// <summary>
	/// The target position is passed as a getter, so ActionCO can re-read it while running.
	/// isLerping clears only after ActionCO finishes.
	/// </summary>
	private IEnumerator LerpPosCO(Vector3 startPos, T target) {
		yield return Game.I.cursorGui.ActionCO(v => {
				Game.I.cursorGui.FollowPosFromUI(v);
			},
			0.1f, startPos, () => target.transform.position
		);
		isLerping = false;
	}

	protected virtual void SetCursorPos(T target) {
		SetCursorPos(target.transform.position);
	}

	protected void SetCursorPos(Vector3 p) {
		Game.I.cursorGui.FollowPosFromUI(p);
	}


	/// <summary>
	/// The close button is unflagged only when this group is the focused one. The current button
	/// gets pointer-exit but stays stored, so KeepLastButton can reuse it.
	/// </summary>
	public override void StopFocusing() {
		if (FocusGroupStatics.CurrentlyFocused == this && CloseButton != null) {
			Debug.LogError("STOP FOCUS ON CLOSE BUTTON FOR "+CloseButton.message.name);
			CloseButton.ControllerFocused = false;
		}
		Exit(currentBtn);
		base.StopFocusing();
	}

	/// <summary>
	/// Every exit handler on the item gets ControllerEventData, and a null item is ignored. A
	/// MapTerrain also gets ResetHold.
	/// </summary>
	void Exit(T item) {
		if (item == null) return;
		IPointerExitHandler[] handlers = item.GetComponents<IPointerExitHandler>();
		foreach (var it in handlers) {
			it.OnPointerExit(ControllerEventData);
		}
		if (item is MapTerrain terr) {
			terr.ResetHold();
		}
	}

	void Enter(T item) {
		IPointerEnterHandler[] handlers = item.GetComponents<IPointerEnterHandler>();
		foreach (var it in handlers) {
			it.OnPointerEnter(ControllerEventData);
		}
		ActivateAgepedia ageDex = item.GetComponentInChildren<ActivateAgepedia>();
		if (ageDex != null) ageDex.OnPointerEnter(ControllerEventData);
	}

	/// <summary>
	/// Nothing runs while input is blocked, this group or all focus is paused, a special focus this
	/// group does not ignore is active, or the mouse is in use.
	/// </summary>
	private void Update() {
		if (StaticInput.BlockPostSwitch) {return;}
		if (paused) return;
		if (FocusGroupStatics.PauseFocusUpdate) return;
		if (FocusGroupStatics.InSpecialFocus && !IgnoreSpecialFocus) return;

		if (StaticInput.CurrentInputSystem == InputSystem.Mouse)
			return;

		// Scroll input adds ScrollAxisDelta times 0.1 to the normalized position, clamped to 0..1.
		// For example, a delta of 1 at 0.95 gives 1.0, not 1.05. Any nonzero input also stops auto
		// scrolling on the recycling list.
		if (connectedScrollRect != null) {
			if (connectedScrollRect.vertical) {
				float v = StaticInput.ScrollAxisDelta(true) * scrollSpeed;
				if (v != 0) {
					connectedScrollRect.OnScroll(fakeEventData);
					if (connectedRecyclingListView != null) {
						connectedRecyclingListView.StopAutoScrolling();
					}
				}
				connectedScrollRect.verticalNormalizedPosition =
					Mathf.Clamp01(connectedScrollRect.verticalNormalizedPosition + v);
			} else {
				// scroll right list
				float v = StaticInput.ScrollAxisDelta() * scrollSpeed;
				if (v != 0) {
					connectedScrollRect.OnScroll(fakeEventData);
					if (connectedRecyclingListView != null) {
						connectedRecyclingListView.StopAutoScrolling();
					}
				}
				connectedScrollRect.horizontalNormalizedPosition =
					Mathf.Clamp01(connectedScrollRect.horizontalNormalizedPosition + v);
			}
		}

		if (Game.I.cursorGui.MouseIsMoving) {
			focusControlsCursor = false;
		}

		if (currentBtn != null) {
			if (focusControlsCursor) {
				SetCursorPos(currentBtn);
			}
			if (StaticInput.ButtonMainDown) {
				Click();
			}
		}

		bool fRight = StaticInput.DetectMove(GameInput.moveRight);
		bool fLeft = StaticInput.DetectMove(GameInput.moveLeft);
		bool fUp = StaticInput.DetectMove(GameInput.moveUp);
		bool fDown = StaticInput.DetectMove(GameInput.moveDown);

		Vector2Int moveDir = new Vector2Int(0, 0);
		if (fRight) moveDir.x += 1;
		if (fLeft) moveDir.x -= 1;
		if (fUp) moveDir.y += 1;
		if (fDown) moveDir.y -= 1;

		bool moving = fRight || fLeft;
		bool movingV = fUp || fDown;

		// Key repeat: after a move, a held direction returns early until 0.35 s have built up,
		// then moves and waits 0.2 s per further step. So from a move at 0 s, holding right moves
		// again near 0.35, 0.55 and 0.75 s. Releasing every direction resets the timer, and the
		// next press moves at once.
		if (digitalTriggered) {
			bool sampleHDir = moving;
			bool sampleVDir = movingV;

			if ((sampleHDir || sampleVDir)) {
				keepPressedTime += Time.deltaTime;

				if (!keepPressedEntered && keepPressedTime < keepPressedThreshold) return;
				if (keepPressedEntered && keepPressedTime < keepPressedDelay) return;

				keepPressedEntered = true;
				keepPressedTime = 0;
			} else {
				keepPressedEntered = false;
				keepPressedTime = 0;
			}
		}

		digitalTriggered = false;

		// Destroyed objects compare equal to null in Unity, so they are dropped here. The loop
		// walks backwards so RemoveAt skips nothing.
		for (int ii = btns.Count - 1; ii >= 0; ii--) {
			if (btns[ii] == null) {
				btns.RemoveAt(ii);
			}
		}

		if (currentBtn == null) currentBtn = btns.FirstOrDefault(x => x != null);
		if (currentBtn == null) return;

		T left = null, right = null, up = null, down = null, downRight = null, downLeft = null, upRight = null, upLeft = null;
		bool leftSet, rightSet, upSet, downSet, downRightSet, downLeftSet, upRightSet, upLeftSet;
		RetrieveNeighs(ref left, ref right, ref up, ref down, ref downRight, ref downLeft, ref upRight, ref upLeft,
			out leftSet, out rightSet, out upSet, out downSet, out downRightSet, out downLeftSet, out upRightSet,
			out upLeftSet);

		Transform currentTapTr = currentBtn.transform;

		T nextToFocus = null;
		bool moveDetected = false;
		// Later checks override earlier ones. With right and up held, right is chosen, then up
		// replaces it, then upRight replaces that when upRight is set.
		if (rightSet && moveDir.x == 1) {
			nextToFocus = right;
			moveDetected = true;
		} else if (leftSet && moveDir.x == -1) {
			nextToFocus = left;
			moveDetected = true;
		}

		if (upSet && moveDir.y == 1) {
			nextToFocus = up;
			moveDetected = true;
		} else if (downSet && moveDir.y == -1) {
			nextToFocus = down;
			moveDetected = true;
		}

		if (downRightSet && moveDir.x == 1 && moveDir.y == -1) {
			nextToFocus = downRight;
			moveDetected = true;
		} else if (downLeftSet && moveDir.x == -1 && moveDir.y == -1) {
			nextToFocus = downLeft;
			moveDetected = true;
		} else if (upRightSet && moveDir.x == 1 && moveDir.y == 1) {
			nextToFocus = upRight;
			moveDetected = true;
		} else if (upLeftSet && moveDir.x == -1 && moveDir.y == 1) {
			nextToFocus = upLeft;
			moveDetected = true;
		}

		if (moveDetected) {
			FocusOn(nextToFocus, _manualFocus: true);
			digitalTriggered = true;
		}
	}

	/// <summary>
	/// A new left-button event at the cursor's screen position goes to each click handler on the
	/// current button.
	/// </summary>
	private void Click() {
		IPointerClickHandler[] clicker = currentBtn.GetComponents<IPointerClickHandler>();
		foreach (var c in clicker) {
			c.OnPointerClick(new PointerEventData(EventSystem.current) {
				button = PointerEventData.InputButton.Left,
				position = UIUtils.CursorScreenPos
			});
		}
	}

	/// <summary>
	/// This default search ranks buttons by transform position. For each eligible button, the
	/// offset on one axis is extended by the other axis's offset times the side weight, and the
	/// smallest extended offset per side wins. With sideWeightX 5, a button at (10, 2) scores 20
	/// and loses to one at (15, 0) scoring 15. A hit on one side also fills its two adjacent
	/// diagonals.
	/// </summary>
	protected virtual void RetrieveNeighs(ref T left, ref T right, ref T up, ref T down, ref T downRight,
	                                      ref T downLeft, ref T upRight, ref T upLeft,
	                                      out bool leftSet, out bool rightSet, out bool upSet, out bool downSet,
	                                      out bool downRightSet, out bool downLeftSet, out bool upRightSet,
	                                      out bool upLeftSet) {
		leftSet = false;
		rightSet = false;
		upSet = false;
		downSet = false;
		downRightSet = false;
		downLeftSet = false;
		upRightSet = false;
		upLeftSet = false;
		float negDist = -100000f;
		float posDist = 100000f;
		float posDistV = 100000f;
		float negDistV = -100000f;
		foreach (var b in btns) {
			if (b == currentBtn)
				continue;

			if (!b.gameObject.activeInHierarchy && !ConsiderInactiveItems)
				continue;

			if (!b.enabled && !ConsiderDisabledItems)
				continue;

			var diff = b.transform.position - currentBtn.transform.position;

			float x = diff.x;
			float y = diff.y;

			float xExtended = x + Mathf.Sign(x) * Mathf.Abs(y) * sideWeightX;
			float yExtended = y + Mathf.Sign(y) * Mathf.Abs(x) * sideWeightY;

			bool leftSide = x < 0 && xExtended >= negDist;
			bool rightSide = x > 0 && xExtended <= posDist;
			bool upSide = y < 0 && yExtended >= negDistV;
			bool downSide = y > 0 && yExtended <= posDistV;

			if (leftSide) {
				negDist = xExtended;
				left = b;
				downLeft = b;
				upLeft = b;
				leftSet = true;
				downLeftSet = true;
				upLeftSet = true;


			}

			if (rightSide) {
				posDist = xExtended;
				right = b;
				downRight = b;
				upRight = b;
				rightSet = true;
				downRightSet = true;
				upRightSet = true;
			}

			// A button with a negative y offset is stored as down and fills both lower diagonals.
			// One with a positive offset fills up.
			if (upSide) {
				negDistV = yExtended;
				down = b;
				downLeft = b;
				downRight = b;
				downSet = true;
				downLeftSet = true;
				downRightSet = true;

			}

			if (downSide) {
				posDistV = yExtended;
				up = b;
				upRight = b;
				upLeft = b;
				upSet = true;
				upRightSet = true;
				upLeftSet = true;

			}

			// A button that qualifies on two axes overwrites the shared diagonal, so diagonals
			// prefer such buttons.
			if (leftSide && downSide) {
				upLeft = b;
			}

			if (rightSide && downSide) {
				upRight = b;
			}

			if (leftSide && upSide) {
				downLeft = b;
			}

			if (rightSide && upSide) {
				downRight = b;
			}
		}
	}
}
