/*
 * Carries the current elder's ID between the handler and the save store. SetValues and Save write
 * it under one key; Load and GetValues read it back and hand the matching definition to the
 * handler.
 */
using UnityEngine;

// The elder that leads the saved game.
public class ElderDefinitionHandlerData : AbstractSaveData
{
    private int currentElderDefID;

    public void SetValues(ElderDefinitionHandler handler)
    {
        currentElderDefID = handler.GetCurrentElderDefinition().ID;
    }

    public void GetValues(ElderDefinitionHandler handler)
    {
        ElderDefinition elder = handler.GetElderDefinitionByID(currentElderDefID);
        // An ID that matches no definition makes the handler load its default elder.
        if (elder == null)
        {
            Debug.LogError($"Could not find Elder with id {currentElderDefID}. Choosing the default one.");
            handler.LoadDefaultElder();
            return;
        }
        handler.SetElderDefinition(elder);
    }

    public void Save()
    {
        SS.SetInt("elder_current_def", currentElderDefID);
    }

    public void Load()
    {
        currentElderDefID = SS.GetInt("elder_current_def");
    }

    public override string ToString()
    {
        return $"Elder def {currentElderDefID}";
    }
}
