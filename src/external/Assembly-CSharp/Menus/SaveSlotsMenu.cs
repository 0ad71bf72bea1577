using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

public class SaveSlotsMenu : MessagePanel
{
    private List<UISaveSlot> slots = new List<UISaveSlot>();

    public bool someActionPerformed;

    private static SaveSlotsMenu _instance;

    /// <summary>
    /// While true, the play button is hidden and selecting a slot plays it at once.
    /// </summary>
    public static bool AutoPlayOnSelectSlot = true;

    public static SaveSlotsMenu I => _instance;

    public GameObject demoSlotGO;

    public ActionButton BtnPlay;

    public ActionButton BtnBack;

    private int SelectedSlotIndex;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
        if (AutoPlayOnSelectSlot)
        {
            BtnPlay.SetActive(false);
        }
        BtnPlay.action = PlaySlot;
        BtnBack.action = Back;
        demoSlotGO.SetActive(false);
    }

    private void Back()
    {
        if (IsOpen && !someActionPerformed)
        {
            someActionPerformed = true;
            Game.I.cameraIntroController.MoveToTitle();
        }
    }

    private void PlaySlot()
    {
        if (!someActionPerformed)
        {
            someActionPerformed = true;
            // The profile check happens before the slot to load is set; both branches then use
            // that slot.
            bool hasProfileData = Game.I.PlayerProfileData.HasProfileData(SelectedSlotIndex);
            LocalDataManager.I.SetSlotToLoad(SelectedSlotIndex);
            if (hasProfileData)
            {
                LocalDataManager.I.LoadSelectedSlot();
                Game.I.cameraIntroController.MoveTo_CurrentGameSlot();
            }
            else
            {
                // A new profile is created and saved, and the default elder is marked as
                // encountered, before the camera moves to the new game.
                Game.I.PlayerProfileData.InitNewProfile();
                Game.I.TryToSaveGame();
                Game.I.elderDefinitionHandler.GetDefaultElder().SetEncountered();
                Game.I.cameraIntroController.MoveToNewGame();
            }
        }
    }

    public override void OpenMenu(bool skipAnimation = false)
    {
        base.OpenMenu(skipAnimation);
        someActionPerformed = false;
        RefreshSlots();
    }

    public void RefreshSlots()
    {
        // Slots are fetched again on every refresh, inactive ones included, and each one's index
        // is its position in that list.
        slots = GetComponentsInChildren<UISaveSlot>(true).ToList();
        for (int i = 0; i < slots.Count; i++)
        {
            UISaveSlot uISaveSlot = slots[i];
            uISaveSlot.SlotIndex = i;
            uISaveSlot.OnDeleteSlot += OnDeleteSlot;
            uISaveSlot.OnSelectSlot += OnSelectSlot;
            uISaveSlot.RefreshSlot();
        }
    }

    private void OnSelectSlot(UISaveSlot slot)
    {
        SelectedSlotIndex = slot.SlotIndex;
        if (AutoPlayOnSelectSlot)
        {
            PlaySlot();
            return;
        }
        // Only the selected slot's button stays pressed.
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].BtnSelect.KeepPressed(i == SelectedSlotIndex);
        }
    }

    private void OnDeleteSlot(UISaveSlot slot)
    {
        if (!someActionPerformed)
        {
            someActionPerformed = true;
            // Both answers clear the guard, but only confirming deletes the slot.
            Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_delete_profile"), delegate
            {
                someActionPerformed = false;
                CommitDeleteSlot(slot);
            }, delegate
            {
                someActionPerformed = false;
            });
        }
    }

    private void CommitDeleteSlot(UISaveSlot slot)
    {
        Game.I.DeleteSlot(slot.SlotIndex);
        // The slot redraws after its data is deleted.
        slot.RefreshSlot();
    }
}
