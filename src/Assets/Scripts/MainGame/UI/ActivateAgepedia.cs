using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RightButtonEvent))]
public class ActivateAgepedia : MonoBehaviour,  IPointerEnterHandler, IPointerExitHandler {
    public GameElementDefinition def;

   
    public static ActivateAgepedia selectedForAgepediaAccess;
	public virtual bool CanShowInAgepedia
    {
		get
        {
			if (def == null)
				return false;
			if (enabled == false)
				return false;
			if (Config.IN_TUTORIAL_SCENE)
				return false;
			if (def.IsLocked())
				return false;
			if (!def.shownInAgepedia)
            {
				TraitDefinition tDef = def as TraitDefinition;
				if (tDef == null)
					return false;
				if (tDef.mergedWithDef == null)
					return false;
			}
			if (!EventopediaSectionButtons.CanSeeInAgepedia(def, out _))
			{
				return false;
			}
			return true;
		}
    }

	public virtual void Activate()
	{
		if (!CanShowInAgepedia)
			return;

		Game.I.audioController.Play("ui_button_click");
		Game.I.eventopedia.MakeAppearAndShowInfoFor(def);
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
		if (CanShowInAgepedia)
        {
            //in special cases we want to draw the cursor only for the very currently selected GameElement
            Game.I.cursorGui.EnterSmallCursor(SmallCursorType.Agepedia, this);

            //add this script (and its content) to the bucket of selection candidates to be accessed by agepedia:
            selectedForAgepediaAccess = this;
        }
    }

    #region Removing Small Cursor:
    public void OnDisable()
    {
        if (!Game.Ready)
        {
            return;
        }
        RemoveSelection();
    }

    public void OnPointerExit(PointerEventData eventData) {
        RemoveSelection();
    }

    public void RemoveSelection()
    {
        Game.I.cursorGui.ExitSmallCursor(this);

        //to make sure we do not leave the button on hold & unable to work:
        if (selectedForAgepediaAccess == this)
        {
            selectedForAgepediaAccess = null;
        }
    }
    #endregion

    public void AssignDef(GameElementDefinition _def) {
        def = _def;
    }

    /// <summary>
    /// This is to remove AgepediaCandidate used in special cases like 'x' hotkey or ObjectSelectedThroughScript.cs script:
    /// </summary>
    public static void RemoveCurrentSelection()
    {
        if (selectedForAgepediaAccess != null) {
            selectedForAgepediaAccess.RemoveSelection();
            selectedForAgepediaAccess = null;
        }
    }
}
