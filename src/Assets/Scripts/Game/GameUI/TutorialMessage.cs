#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;
using Cat;
using TMPro;

public class TutorialMessage : GameUIElement
{
    public GameObject elderNarratorBG, gameNarratorBG; //To deactivate less often
    public AnimatedTextUI textUI;
    public ControllerIconUI ControllerIconUI;
    public GameUIElement selectionPromptUI_OnMsg;
    public FloatingClassUI FloatingClassUI1, FloatingClassUI2, FloatingClassUI3, FloatingClassUI4;
    public Button advanceButton;
    public GameObject previewContainerGO;
    public GameElementPreview preview;
    public TextUI speakerNameUI;

    public SelectionPrompt selectionPromptUI => SelectionPrompt.I;

    public override void Awake()
    {
        base.Awake();
        
        //Set this, do not touch in the inspector
        advanceButton.GetComponent<ActionButton>().action += Game.I.tutorialController.ManualCompleteCurrentTutorial;
    }

    public void EnableAdvanceButton(bool choice)
    {
        selectionPromptUI_OnMsg.gameObject.SetActive(choice);
    }

    #region TEXT    

    public void SetText(string text, TextBoxType textBoxType = TextBoxType.InGameCharacter)
    {
        //Same logic as elsewhere
        Color color = Color.white;
        switch (textBoxType)
        {
            case TextBoxType.InGameCharacter:
                color = Color.white;
                break;
            case TextBoxType.ElderNarrator:
                color = ColorHelper.Loulou;
                break;
            case TextBoxType.GameNarrator:
                color = ColorHelper.LightSteelBlue;
                break;
        }
        textUI.AnimateText(text, color, textBoxType);
    }

    public void CompleteText()
    {
        textUI.CompleteText();
    }

    #endregion

    public void SetEnabled()
    {
        enabled = true;
    }

    #region MOVEMENT
    public float smoothMovement = 0.15f;    //For the charging story
    public float moveAwaySpeed = 50f;
    Vector3 newPos = Vector3.zero;
    public float rectOffset = 20f;
    Vector2 escapeDirection = Vector2.right;
    public int keepAwayOffset = 200;    //In pixels, how far this tutorial bubble sticks away from the feature it's following
    [HideInInspector] public Transform targetTransform;
    [HideInInspector] public float targetOffset;   //Set it as a multiple of the height of the tutorialUI
    public Vector2 targetPosition;  //Goal position, not the follow target

    public void SetTargetTransform(Transform tr, float offset)
    {
        targetTransform = tr;
        targetOffset = offset;

        //Also, calculate the stuff to not only avoid, but to escape if it's in the way
        if (targetTransform != null)
        {
            //1) Same direction as Pip
            Vector3 pipPos = Game.I.WorldPos;
            escapeDirection = (Vector2)(pipPos - targetTransform.position);
            escapeDirection.y = 0f; //only X
            if (System.Math.Abs(escapeDirection.x - 0f) < 0.01f) escapeDirection = Vector2.right;
            escapeDirection.Normalize();
        }
    }

    private void Update()
    {
        if (!Game.I.tutorialController.IsCurrentlyShowing()) return;

        //Direct box containing the target
        Rect targetRect = uiRectTr.rect;
        Vector2 targetAnchoredPos = uiRectTr.anchoredPosition;
        targetRect.x += targetAnchoredPos.x;
        targetRect.y += targetAnchoredPos.y;
        targetRect.x += -rectOffset;
        targetRect.y += -rectOffset;
        targetRect.width += rectOffset * 2f;
        targetRect.height += rectOffset * 2f;

        //Where is the tutorial going to be in the UI
        Vector2 converted = Vector2.zero;
        if (targetTransform != null)
        {
            //2) Compute converted position, but with the avoidance
            Vector2 offsetRelative = escapeDirection * targetOffset;

            bool isItUI = targetTransform is RectTransform;
            converted = (Vector2)UIUtils.WorldToUIPoint(targetTransform.position, isItUI, false, null, true);
            converted += offsetRelative;

            //Position, slight offset and naive X, should be near target
            float x = converted.x + keepAwayOffset * escapeDirection.x;
            newPos.x = x;
            if (!Game.I.tutorialController.CurrentTutorialInstance.disallowFollowY) newPos.y = converted.y;
        }
        else
        {
            newPos = targetPosition;
        }

        //Constructing UI (now with a possible rect, not just aimed at a specific convert position)
        newPos = (Vector3)Game.I.interfaceRepositioner.CheckLimitsUI(newPos , targetRect.width, targetRect.height, false, false);

        //Move away from target's POINT if too close
        if (!Game.I.tutorialController.CurrentTutorialInstance.disallowFollowY && converted != Vector2.zero && Mathf.Abs(converted.x - newPos.x) < keepAwayOffset * 0.6f)
            newPos.y += 100f;

        var smoothY = Mathf.Lerp(uiRectTr.anchoredPosition.y, newPos.y, smoothMovement);
        float usedX = newPos.x;
        Vector2 newXSmoothY = new Vector2(usedX, smoothY);
        base.SetPos(newXSmoothY);
    }

    public void Clear()
    {
        targetTransform = null;
    }
    #endregion
}
