/*
 * Drives the sprites shown while a building is being worked on: a structure with a back layer, a
 * stage sign, curing-state sprites and a task sprite. Fill is drawn through the material's
 * "_Cutoff" float, and coroutines raise or lower it over time. InitStages must run first, because
 * ForceEmpty and AnimateSetupCO read the stored maxStages. Signs are indexed by maxStages minus
 * the stage, so covering every stage needs maxStages + 1 sprites.
 */
using System.Collections;
using UnityEngine;

public class BuildingWipStructure : MonoBehaviour {

    public SpriteRenderer structureLvl1;
    public SpriteRenderer structureLvl1_Back;
    public SpriteRenderer structureSign;

    public Sprite[] signs;

    public SpriteRenderer structure_SpecialStateCuring;
    public SpriteRenderer structure_SpecialStateCuring_Back;

    public SpriteRenderer structureTask;

    /// <summary>
    /// Set only by InitStages.
    /// </summary>
    int maxStages;

    /// <summary>
    /// FX from the latest AnimateWippingCO; it is destroyed before a new one spawns and also on
    /// Hide.
    /// </summary>
    GameObject buildingWipFXGo;

    public void InitStages(int maxStages) {
        this.maxStages = maxStages;
        ForceStage(0, maxStages);
        // Starts at stage 0 but hidden, so nothing shows until a coroutine or SetAsWipPostLoad
        // enables renderers.
        Hide();
    }

    public void ForceStage(int currentStage, int maxStages) {
        // Example: maxStages 3 and currentStage 1 give state 2, so the structure stays full and
        // signs[2] is shown; currentStage 3 gives state 0, which empties and disables the
        // structure.
        var state = maxStages - currentStage;

        // Showing the WIP sprites based on the state.

        if (structureLvl1.enabled) {
            ForceFill(state >= 1 ? 1 : 0, structureLvl1, structureLvl1_Back);
        }

        // An out-of-range state logs and keeps the old sign, but the structure fill above has
        // already been applied.
        if (state < 0 || state >= signs.Length) {
            Cat.Debug.LogError(string.Format("Cannot set stage {0} N signs are {1}", state, signs.Length), gameObject);
            return;
        }

        // Finally set the correct sign.
        structureSign.sprite = signs[state];
    }

    public void ForceEmpty() {
        ForceStage(maxStages, maxStages);
    }

    public IEnumerator AnimateEnterCustomCO(SpriteRenderer sr) {
        // No back layer here, and the sign only appears once the fill has finished.
        yield return AnimateFill(sr, null);
        structureSign.enabled = true;
    }

    public IEnumerator AnimateEnterSpecialCO(WorkAction workAction) {
        // Only the two cure actions animate; every other action finishes at once.
        switch (workAction) {
            case WorkAction.CureCSS:
            case WorkAction.CureBSS:
                yield return AnimateFill(structure_SpecialStateCuring, structure_SpecialStateCuring_Back);
                break;
        }
    }

    public IEnumerator AnimateExitSpecialCO(WorkAction workAction) {
        switch (workAction) {
            case WorkAction.CureCSS:
            case WorkAction.CureBSS:
                yield return AnimateClear(structure_SpecialStateCuring, structure_SpecialStateCuring_Back);
                break;
        }
    }

    public IEnumerator AnimateSetupCO() {
        yield return AnimateFill(structureLvl1, structureLvl1_Back);
        // maxStages - 1 is the sign for stage 1, the first step after setup.
        structureSign.sprite = signs[maxStages - 1];
        structureSign.enabled = true;
    }

    IEnumerator AnimateFill(SpriteRenderer sr, SpriteRenderer srBack) {
        yield return AnimateFill(rising: true, sr, srBack);
    }

    IEnumerator AnimateClear(SpriteRenderer sr, SpriteRenderer srBack) {
        yield return AnimateFill(rising: false, sr, srBack);
    }

    IEnumerator AnimateFill(bool rising, SpriteRenderer sr, SpriteRenderer srBack) {
        var period = 0.5f;
        var t = 0f;
        // t grows by deltaTime / period each frame, so the loop takes about 0.5 s. Clamping makes
        // the last frame land exactly on 1 or 0, so a clear ends with the renderers disabled.
        while (t < 1f) {
            t += Time.deltaTime / period;
            t = Mathf.Clamp01(t);
            var v = rising ? (t) : (1 - t);
            ForceFill(v, sr, srBack);
            yield return null;
        }
    }

    public bool HasWipStructure(Building b) {
        // Every definition that is not planted counts as having a structure.
        var hasStructure = !b.definition.IsPlanted;
        return hasStructure;
    }

    public SpriteRenderer GetStructure(Building b) {
        // Task definitions use the task sprite; planted non-task definitions get null; all others
        // use the level 1 structure.
        var wip = structureLvl1;
        if (b.definition.IsTask()) {
            wip = structureTask;
        } else if (!HasWipStructure(b)) {
            wip = null;
        }

        return wip;
    }

    public SpriteRenderer GetStructureBack(Building b) {
        var wipBack = structureLvl1_Back;
        // Task definitions have no back layer.
        if (b.definition.IsTask()) {
            wipBack = null;
        } else if (!HasWipStructure(b)) {
            wipBack = null;
        }

        return wipBack;
    }

    public IEnumerator AnimateWippingCO(Building building, float period, int toStage, int maxStages) {
        // Clean FX that was still played previously
        if (ObjectUtils.NotNull(buildingWipFXGo)) {
            SpecialFXHandler.CleanDestroyFX(buildingWipFXGo);
        }

        // Select the correct fx (building / plant)
        var fxPrefab = building.definition.IsPlanted ? Game.I.specialFXHandler.buildingPlantWipFX : Game.I.specialFXHandler.buildingWipFX;

        // Play the FX.
        buildingWipFXGo = Game.I.specialFXHandler.SpawnFX(fxPrefab);
        buildingWipFXGo.transform.position = transform.position;

        //Run animation
        SpriteRenderer targetSr = null;
        SpriteRenderer targetSrBack = null;
        // The structure only drains when toStage reaches maxStages; intermediate stages just play
        // the FX and change the sign.
        if ((maxStages - toStage) == 0) {
            // FINISHED -> so animate the AfterWip sprite
            targetSr = GetStructure(building);
            targetSrBack = GetStructureBack(building);
        }

        if (ObjectUtils.NotNull(targetSr)) {
            targetSr.enabled = true;
            if (ObjectUtils.NotNull(targetSrBack)) {
                targetSrBack.enabled = true;
            }
        }

        var t = 0f;
        // The loop waits the full period even when there is no target renderer.
        while (t < 1f) {
            t += Time.deltaTime / period;
            t = Mathf.Clamp01(t);
            if (ObjectUtils.NotNull(targetSr)) {
                // Fill goes from 1 down to 0; the final ForceFill(0) disables both renderers.
                ForceFill(1 - t, targetSr, targetSrBack);
            }
            yield return null;
        }

        structureSign.sprite = signs[maxStages - toStage];

        // Stop the FX.
        SpecialFXHandler.CleanDestroyFX(buildingWipFXGo);
    }

    public void Show() {
    }

    public void Hide() {
        structureSign.enabled = false;
        structureLvl1.enabled = false;
        structureLvl1_Back.enabled = false;
        structure_SpecialStateCuring.enabled = false;
        structure_SpecialStateCuring_Back.enabled = false;
        structureTask.enabled = false;

        if (ObjectUtils.NotNull(buildingWipFXGo)) {
            SpecialFXHandler.CleanDestroyFX(buildingWipFXGo);
        }
    }

    public void SetStage_CuresSpecialState() {
        // Hiding first leaves only the two curing sprites visible.
        Hide();
        structure_SpecialStateCuring.enabled = true;
        structure_SpecialStateCuring_Back.enabled = true;
    }

    void ForceFill(float v, SpriteRenderer sr, SpriteRenderer srBack) {
        SetSpriteFill(v, sr);
        if (srBack != null) {
            // The back layer runs 0.2 ahead and is clamped: a front fill of 0.5 gives 0.7, and 0.9
            // gives 1.
            SetSpriteFill(Mathf.Clamp01(v + 0.2f), srBack);
        }
        // At zero the back layer would still be at 0.2 and visible, so both renderers are switched
        // off explicitly.
        if (v == 0) {
            sr.enabled = false;
            if (srBack != null) {
                srBack.enabled = false;
            }
        }
    }

    void SetSpriteFill(float v, SpriteRenderer sr) {
        sr.enabled = v > 0;
        // Cutoff is the inverse of fill: v = 1 gives cutoff 0, fully drawn.
        MaterialPropUtils.SetMaterialFloat(sr, "_Cutoff", 1 - v);
    }

    public void SetWIPActivated(bool choice) {
        // Swaps the shared material on the five structure renderers; the sign keeps its own.
        if (choice) {
            structureTask.sharedMaterial = Game.I.materialHelper.buildingsMaterial;
            structure_SpecialStateCuring_Back.sharedMaterial = Game.I.materialHelper.buildingsMaterial;
            structure_SpecialStateCuring.sharedMaterial = Game.I.materialHelper.buildingsMaterial;
            structureLvl1.sharedMaterial = Game.I.materialHelper.buildingsMaterial;
            structureLvl1_Back.sharedMaterial = Game.I.materialHelper.buildingsMaterial;

        } else {
            structureTask.sharedMaterial = Game.I.materialHelper.grayedoutMaterial_Outlined;
            structure_SpecialStateCuring_Back.sharedMaterial = Game.I.materialHelper.grayedoutMaterial_Outlined;
            structure_SpecialStateCuring.sharedMaterial = Game.I.materialHelper.grayedoutMaterial_Outlined;
            structureLvl1.sharedMaterial = Game.I.materialHelper.grayedoutMaterial_Outlined;
            structureLvl1_Back.sharedMaterial = Game.I.materialHelper.grayedoutMaterial_Outlined;

        }
    }

    public void SetAsWipPostLoad(Building b) {
        // Force enable the correct WIP structures.

        var structure = GetStructure(b);
        var structureBack = GetStructureBack(b);

        // After a load, the structure is shown at whatever fill its material already holds, with
        // no animation, and the sign is hidden.
        structureSign.enabled = false;

        if (structure != null) {
            structure.enabled = true;
        }
        if (structureBack != null) {
            structureBack.enabled = true;
        }
    }

}
