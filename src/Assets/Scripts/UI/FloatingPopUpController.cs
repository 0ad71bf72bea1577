using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

public class FloatingPopUpController : MonoBehaviour, IClearable {

    public static bool DEBUG_MOVEMENT = false;

    /// Main flying popups, from hero to base UI, or others
    private List<FloatingPopUp> movingPopUps;

    private float waitCounter = 0;

    public void Initialise() => movingPopUps = new List<FloatingPopUp>();

    public void Clear() {
        for (int i = 0; i < movingPopUps.Count; i++) {
            FloatingPopUp item = movingPopUps[i];
            if (item == null) {
                Cat.Debug.LogWarning($"Found a null popup in {nameof(FloatingPopUpController)}");
                continue;
            }
            item.StopAllCoroutines();
            Destroy(item.gameObject);
        }
        movingPopUps.Clear();
    }

    /// <summary>
    /// Gets a new floating popup in a pooled way and initializes with given params.
    /// </summary>
    public FloatingPopUp GetMovingPopUp(FloatParams floatParams) {
        floatParams.toPos.z = 0;
        floatParams.fromPos.z = 0;

        if (DEBUG_MOVEMENT)
            UnityEngine.Debug.Log(string.Format("Params: {0}", floatParams));

        // if popup is currently moving from same parent, to same child, we can ignore the destroy callback etc
        FloatingPopUp popup = GetExistingMovingPopUp(floatParams, movingPopUps);

        # region handle case when we need a new one

        bool isNewFloatPopUp = popup == null;
        if (isNewFloatPopUp) {
            if (DEBUG_MOVEMENT)
                UnityEngine.Debug.Log("Creating a new float popup!");

            popup = FloatingPopUp.GetInstance(transform);
            movingPopUps.Add(popup);
            // when this shoudl disappear, it's explosion time, so we remove it from moving and stuff
            popup.onEnd += UnregisterMovingPopUp;
            popup.isNewPopUp = true;
        } else {
            if (DEBUG_MOVEMENT)
                UnityEngine.Debug.Log($"Retrieved existing popup which is currently at pos {popup.transform.position}");

            if (!popup.hasStartedMoving) {
                popup.TriggerInitialCallback();
            }

            popup.StopAllCoroutines();
            popup.isNewPopUp = false;
            popup.ResetPulseMaterial();
        }
        #endregion

        float speedMod = Game.I.IsPlayTime() ? GConfig.I.floatTravelSpeed_PlayTurn : GConfig.I.floatTravelSpeed_StartTurn;

        popup.SetSpeed(speedMod);
        popup.SetSprite(floatParams.sprite);
        popup.SetColor(floatParams.color);
        popup.ShowBubbleSprite(floatParams.showBubbleSprite);
        popup.SetParams(floatParams);
        popup.ApplyPositionParams(floatParams);

        if (isNewFloatPopUp) {
            popup.ForceToNominalFromWorldPos();
        } else {
            popup.RefreshFromWorldPos();
        }

        popup.ResetCallbacks();

        // if it's a new popup, we need to call it ourselves; if it's retrieved, we already called it
        if (isNewFloatPopUp) {
            popup.AddInitialCallback(floatParams.initialCallback);
        }

        popup.AddDestroyCallback(floatParams.destroyCallback);
        popup.AddHalfwayCallback(floatParams.halfwayCallback);

        popup.callbackDef = floatParams.callbackDef;
        popup.initialCallbackValue = floatParams.initialCallbackValue;
        popup.destroyCallbackValue = floatParams.destroyCallbackValue;
        popup.shouldDestroy = floatParams.shouldDestroy;
        popup.callbackN = floatParams.callbackN;

        return popup;
    }

    public bool HasPopUpsMovingAround() => movingPopUps.Count > 0;

    public IEnumerator WaitForAllPopUpsToArriveCO() {
        while (HasPopUpsMovingAround()) {
            waitCounter += Time.deltaTime;
            if (waitCounter > 30f) {
                Cat.Debug.LogWarning($"After 30 secs, moving pop ups are still moving: {movingPopUps.Count}\n First is {movingPopUps[0].name}", movingPopUps[0].gameObject);
                waitCounter = 0f;
            }
            yield return null;
        }
        waitCounter = 0;
    }

    public void UnregisterMovingPopUp(FloatingPopUp popUp) {
        movingPopUps.Remove(popUp);
    }

    // check if this popup is currently moving (from A to B, or if it has been told to return)
    FloatingPopUp GetExistingMovingPopUp(FloatParams floatParams, List<FloatingPopUp> movingList) {
        for (int i = movingList.Count - 1; i >= 0; i--) {
            FloatingPopUp pop = movingList[i];
            if (pop.Sprite != floatParams.sprite)
                continue;
            if ((floatParams.fromTr != null && pop.CurrentTargetTransform == floatParams.fromTr)
                || (floatParams.fromTr == null && pop.CurrentTargetPos == floatParams.fromPos))
                return pop;
        }
        return null;
    }

}
