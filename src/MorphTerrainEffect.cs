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
            MapTerrain mapTerrain = ((IEnumerable<Cell>) this.RelatedEventLogic.GetComponent<AdjacentToTerrainTerrainEventSelector>().AdjCells).Select<Cell, MapTerrain>((System.Func<Cell, MapTerrain>) (x => Game.I.mapController.GetTerrainSelectable((Cell) x) as MapTerrain)).ToList<MapTerrain>().FirstOrDefault<MapTerrain>((System.Func<MapTerrain, bool>) (otherTerrain => Game.I.grid.Norm1Distance(otherTerrain.cell, targets[0].cell) == 1 && otherTerrain.Definition.ID == targets[0].Definition.ID));
            this.def = ((IEnumerable<TerrainDefinition>)mapTerrain.additionalDefinitions).FirstOrDefault<TerrainDefinition>((System.Func<TerrainDefinition, bool>) (x => x.IsAnimalBounty));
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

    public override List<MapTerrain> FilterTargets(List<MapTerrain> targets) => targets.LWhere<MapTerrain>((System.Func<MapTerrain, bool>) (t => !t.HasDefinition(this.def)));
}
