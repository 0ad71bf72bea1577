/*
 * Damages buildings on target terrains that hold a non-task building, optionally also hitting
 * nearby terrains. Each hit goes through bit, which clears, destroys or damages according to the
 * flags and adds damage times BalanceHelper.DamageAV to EventEffect.TotActionValue.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class DamageTerrainEffect : TerrainEventEffect
{
    public int damage = 1;
    public int area;
    public bool destroy;
    public bool finalDestroy;

    public override string[] TooltipParams => new string[2]
    {
        damage.ToString(),
        (ChancePerTarget * 100f).ToString("0")
    };

    public override EffectType EffectType => EffectType.BuildingDamage;

    public override bool HasValue => true;

    public override int EffectValue => damage;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        foreach (MapTerrain target in targets)
        {
            if (target.HasNonTaskBuilding())
            {
                if (this.area > 0)
                {
                    // An area of 1 uses the Plus grid shape and any larger area uses Repetidas.
                    // Neighbours are hit before the target, whether or not they hold a building.
                    foreach (ITerrainSelectable neighbour in Game.I.mapController.GetNeighbours(
                                 target, this.area == 1 ? SelectionGridTypeEnum.Plus : SelectionGridTypeEnum.Repetidas))
                        this.bit(neighbour as MapTerrain);
                }
                this.bit(target);
            }
        }

        yield break;
    }

    private void bit(MapTerrain hitTerrain)
    {
        if (this.finalDestroy)
            hitTerrain.ClearBuilding();
        else if (this.destroy)
        {
            if (hitTerrain.ActualBuilding != null)
                hitTerrain.ActualBuilding.DamageDestroy(DamageType.Physical);
        }
        else
            hitTerrain.DamageBuilding(this.damage, DamageType.Physical);
        // This line uses damage even when destroy or finalDestroy is set. For example, with damage
        // 2, three hits add 6 × DamageAV.
        EventEffect.TotActionValue += this.damage * BalanceHelper.DamageAV;
    }
}
