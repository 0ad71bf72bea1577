/*
 * Keeps one wind force and pushes it to every building, to the special effects spawned by active
 * event predictions, and to the global _WindForce shader value. ResetGame removes and then re-adds
 * its prop-change handler, so repeated resets keep a single subscription, and it restores
 * baseWindForce. Each prop change reapplies the current force unless a save is loading. Update
 * lets a debug key or the continuous test flag apply testWindForce.
 */
using UnityEngine;

public class WindHandler : MonoBehaviour
{
    public float baseWindForce = 0.1f;

    private float currentWindForce;
    [Range(-5f, 5f)]
    public float testWindForce;
    public bool continuousWindTest;
    
    public float WindForce => currentWindForce;

    public void Initialise()
    {
    }

    public void ResetGame() {
        Game.I.WorldPropsHandler.onPropsChanged -= HandlePropsChange;
        Game.I.WorldPropsHandler.onPropsChanged += HandlePropsChange;
        HandlePropsChange();

        ResetWindForce();
    }

    private void OnDestroy() {
        if (ObjectUtils.NotNull(Game.I) && Game.I.WorldPropsHandler != null) {
			Game.I.WorldPropsHandler.onPropsChanged -= HandlePropsChange;
        }
    }

    void HandlePropsChange() {
		// Reapplying is skipped only while both loading flags are set.
		if (Game.I.IsCurrentlyLoading && Game.I.SaveGameData.CurrentlyLoading)
            return;

        SetWindForce(currentWindForce);
	}

    private void Update()
    {
        // && binds tighter than ||, so continuousWindTest applies the test force every frame even
        // when debug keys are off.
        if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.H) || continuousWindTest)
        {
            SetWindForce(testWindForce);
        }
    }


    public void SetWindForce(float force)
    {
        currentWindForce = force;

        foreach (var b in Game.I.buildingsHandler.AllBuildings())
        {
            b.ApplyWind(currentWindForce);
        }

        // Effects receive a tenth of the force; for example, 0.1 becomes 0.01.
        var forceDiv = currentWindForce * 0.1f;

        foreach (var p in Game.I.eventController.activePredictionsList)
        {
            var eLogic = p.EventLogic;
            if (eLogic == null)
            {
                Debug.LogWarning("Found null eLogic in active predictions");
                continue;
            }
            var sga = eLogic.GetComponent<StartSequenceGeneralAnimation>();
            // Predictions without spawned animation data are skipped.
            if (sga.LatestData == null)
                continue;

            var fxToRevert = sga.LatestData.spawnedFXToDeleteAtRevert;

            foreach (var x in fxToRevert)
            {
                var sfx = x.GetComponent<SpecialFX>();
                if (sfx != null)
                {
                    sfx.ApplyWind(forceDiv);
                }
            }

            var fxToRemoveAfter = sga.LatestData.spawnedFXsToDeleteAtEndOfAppearance;
            foreach (var x in fxToRemoveAfter)
            {
                // Destroyed entries in this list are skipped.
                if (x == null)
                    continue;

                var sfx = x.GetComponent<SpecialFX>();

                if (sfx != null)
                {
                    sfx.ApplyWind(forceDiv);
                }
            }
        }

        Shader.SetGlobalFloat("_WindForce", currentWindForce);
    }

    public void ResetWindForce()
    {
        SetWindForce(baseWindForce);
    }
}
