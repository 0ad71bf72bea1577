/*
 * Temporarily adds a terrain definition to each target, adds its action value, and flags the
 * tile's UI, then refreshes roads and building borders. With getFromSelector, the definition is
 * instead the animal-bounty definition of an adjacent terrain of the same type, found through the
 * AdjacentToTerrainTerrainEventSelector on RelatedEventLogic. Revert removes the definition and
 * restores the sea colour. FilterTargets drops terrains that already have the definition.
 */
using Cat.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
 
 
public class MorphTerrainEffect : TerrainEventEffect
{
    public TerrainDefinition def;
    public bool applyToSeaToo;
    public bool getFromSelector;

    public override string[] TooltipParams => new string[2]
    {
        this.def.GetPrettyName(false),
        (this.ChancePerTarget * 100f).ToString("0")
    };

    public override string[] MergedTooltipParams => new string[1]{ LocalizationEngine.GetText("morph_animal_generic") };

    public override string Key
    {
        get
        {
            // The suffix is "add" for addition definitions and "new" otherwise, and "animal"
            // overrides both for animal-bounty definitions. For example, base key K with an
            // addition bounty gives K_animal.
            string str = this.def.addition ? "add" : "new";
            if (this.def.IsAnimalBounty)
                str = "animal";
            return base.Key + "_" + str;
        }
    }

    public override EffectType EffectType => EffectType.TerrainMorph;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        if (this.getFromSelector)
        {
            // Among the selector's adjacent cells, this takes the first terrain exactly one Norm1
            // step from the first target that shares its definition ID; only targets[0] is
            // consulted.
            MapTerrain mapTerrain = this.RelatedEventLogic.GetComponent<AdjacentToTerrainTerrainEventSelector>().AdjCells.Select(x => Game.I.mapController.GetTerrainSelectable(x) as MapTerrain).ToList().FirstOrDefault(otherTerrain => Game.I.grid.Norm1Distance(otherTerrain.cell, targets[0].cell) == 1 && otherTerrain.Definition.ID == targets[0].Definition.ID);
            this.def = mapTerrain.additionalDefinitions.FirstOrDefault(x => x.IsAnimalBounty);
        }
        for (int index = 0; index < targets.Count; ++index)
        {
            MapTerrain targetTerrain = targets[index];
            targetTerrain.AddTemporaryTerrainDefinition(this.def);
            EventEffect.TotActionValue += this.def.ActionValue;
            targetTerrain.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));
        }
        if (this.applyToSeaToo)
            Game.I.seaCreator.ApplyFrom(this.def);
        Game.I.mapController.roadController.CheckRoadModifications();
        Game.I.BuildingPlacementHandler.RefreshBorders(false);
        yield break;
    }

    /// <summary>
    /// With getFromSelector the definition is only known inside Perform, so the estimate is zero.
    /// Otherwise, for example, 3 targets with ActionValue 2 give 6.
    /// </summary>
    public override float EstimatedActionValue(int nTargets) => !this.getFromSelector ? (float) nTargets * this.def.ActionValue : 0.0f;

    public override void Revert(List<MapTerrain> targets)
    {
        for (int index = 0; index < targets.Count; ++index)
        {
            MapTerrain mapTerrain = targets[index];
            mapTerrain.RemoveAdditionalDef(this.def);
            mapTerrain.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));

        }
        if (this.applyToSeaToo)
            Game.I.seaCreator.RestoreSeaColor();
        Game.I.mapController.roadController.CheckRoadModifications();
    }

    public override List<MapTerrain> FilterTargets(List<MapTerrain> targets) => targets.LWhere(t => !t.HasDefinition(this.def));
}
