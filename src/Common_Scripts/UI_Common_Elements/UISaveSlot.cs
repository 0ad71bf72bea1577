/*
 * Shows one save-profile slot in a slot picker: either its profile summary or an empty
 * placeholder. Its delete and select buttons are forwarded to whoever subscribes. RefreshSlot
 * loads the slot as the current profile to read play time, unlocks, won stories and game progress.
 */
using System;
using Cat;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISaveSlot : MonoBehaviour
{
    public int SlotIndex;
    public GameObject ProfileGo;
    public GameObject EmptySlotGo;
    public GameObject SharedDataGo;

    public ValuedIconUI UIUnlocks;
    public ValuedIconUI UIProfilePlayTime;
    public ValuedIconUI UIWonStories;
    public UIGameProgress UIGameProgress;

    public ActionButton BtnDelete;
    public ActionButton BtnSelect;

    public Action<UISaveSlot> OnSelectSlot;
    public Action<UISaveSlot> OnDeleteSlot;

    /// <summary>
    /// The buttons are wired here, but the two callbacks are read only at press time, so they may
    /// be assigned after Awake.
    /// </summary>
    public void Awake()
    {
        BtnDelete.action = DeleteSlot;
        BtnSelect.action = SelectSlot;
    }

    public void RefreshSlot()
    {

        var hasProfile = Game.I.PlayerProfileData.HasProfileData(this.SlotIndex);

        this.BtnDelete.SetActive(hasProfile);
        this.ProfileGo.SetActiveFast(hasProfile);
        this.EmptySlotGo.SetActiveFast(!hasProfile);
        this.SharedDataGo.SetActiveFast(hasProfile);

        if(hasProfile)
        {
            // Switches the shared current profile to this slot, so refreshing several slots leaves
            // the last refreshed one loaded.
            Game.I.PlayerProfileData.ForceSlotAndLoad(this.SlotIndex);
            Game.I.PlayerProfileData.RetrievePlayerData(loadGameDefState: true);
            
            Game.I.unlocksHandler.AssignEncounteredPercentage(this.UIUnlocks);
            
            this.UIProfilePlayTime.SetText(Game.I.PlayerProfileData.CurrentProfilePlayTime.ToPlayTimeText());
            
            this.UIWonStories.SetNumber(Game.I.PlayerProfileData.saveData.nWonStories);

            // Progress is filled only when this slot has a saved game to load; otherwise it is
            // shown empty.
            if(Game.I.SaveGameData.HasGameToLoad(this.SlotIndex))
            {
                var highScore = Game.I.highScoreHandler.LoadGameProgress(this.SlotIndex);
                this.UIGameProgress.SetProgress(highScore);
            }
            else
            {
                this.UIGameProgress.SetEmptyProgress();
            }
        }
    }

    void DeleteSlot()
    {
        // With no subscriber assigned, the press does nothing.
        this.OnDeleteSlot?.Trigger(this);
    }

    void SelectSlot()
    {
        this.OnSelectSlot?.Trigger(this);
    }

}
