/*
 * Removes extra definitions from target terrains: either the specific def, or, when def is null,
 * every addition definition carrying trait. def takes priority over trait in the tooltip, Perform
 * and Revert. Trait-based removals are recorded per terrain in removedByTrait so that Revert
 * re-adds exactly those definitions.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class RemoveTerrainEffect : TerrainEventEffect
{
    public TerrainDefinition def;
    public TerrainTrait trait;
    /// <summary>
    /// Keyed by terrain. A later Perform on the same terrain overwrites the earlier list, and this
    /// class never removes entries.
    /// </summary>
    private Dictionary<MapTerrain, List<TerrainDefinition>> removedByTrait = new Dictionary<MapTerrain, List<TerrainDefinition>>();

    public override string[] TooltipParams => new string[1]{ PrettyName };

    private string PrettyName
    {
        get
        {
            if (ObjectUtils.NotNull(def))
                return def.GetPrettyName(false);
            return trait.GetPrettyName(false);
        }
    }

    public override EffectType EffectType => EffectType.TerrainRemove;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
        {
            if (ObjectUtils.NotNull(def))
            {
                target.RemoveAdditionalDef(def);
                target.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));
            }
            else if (ObjectUtils.NotNull(trait))
            {
                // Captured before RemoveAdditionalDef(trait) so it reflects the definitions
                // present at removal time; it keeps only addition definitions that have the trait.
                removedByTrait[target] = target.additionalDefinitions.FindAll(d => d.addition && d.HasTrait(trait));
                target.RemoveAdditionalDef(trait);
                target.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));
            }
        }

        yield break;
    }

    public override void Revert(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
        {
            if (ObjectUtils.NotNull(def))
            {
                target.AddTemporaryTerrainDefinition(def);
                target.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));
            }
            else if (ObjectUtils.NotNull(trait) && removedByTrait.TryGetValue(target, out var removed))
            {
                foreach (var removedDef in removed) target.AddTemporaryTerrainDefinition(removedDef);
                target.InfoUI.ApplyTempWarning(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition));
            }
        }
    }
}
