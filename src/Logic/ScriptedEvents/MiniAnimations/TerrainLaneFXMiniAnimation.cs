/*
 * Sends one moving lane effect per distinct row or column among the targets, each starting just
 * beyond the grid edge named by IncomingDirection. Every lane is wired so that creatures it hits
 * play an animation, may be carried along and receive the event's creature effects. After all
 * lanes are spawned, the camera follows the middle lane until that zoom coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Make a vertical or horizontal lane of fire (or ice)
///     move on targets.
/// </summary>
public class TerrainLaneFXMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     The animation to apply to the creature.
    /// </summary>
    public AnimChoice HitCreatureAnim;

    /// <summary>
    ///     Direction from which the lane of fire should come from.
    /// </summary>
    public Direction IncomingDirection;

    /// <summary>
    ///     Whether it should bring the creatures away or just pass-through destroy
    ///     everything.
    /// </summary>
    public bool PickUpCreatures;

    /// <summary>
    ///     The sfx to launch.
    /// </summary>
    public AudioClipContainer sfx;

    /// <summary>
    ///     The prefab to use as specfic fx for this animation.
    /// </summary>
    public GameObject specificFXPrefabH;

    /// <summary>
    ///     Same, but an alternate one for vertical starts.
    /// </summary>
    public GameObject specificFXPrefabV;

    /// <summary>
    /// East or west means the lanes sweep sideways, so each lane is identified by a row index (j);
    /// north or south uses column indices (i).
    /// </summary>
    private bool horizontal => IncomingDirection == Direction.E || IncomingDirection == Direction.W;

    private void OnValidate()
    {
        // Skips objects that are not in a valid scene, such as prefab assets, so those are not
        // renamed.
        if (!gameObject.scene.IsValid()) return;

        if (specificFXPrefabH != null) name = "FX_" + specificFXPrefabH.name;
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        data.PlaySFX(sfx, false);

        // Distinct indices in order of first appearance; every target is expected to be a
        // MapTerrain. For example, cells (2,5), (3,5) and (2,6) give rows [5, 6] going east, or
        // columns [2, 3] going north.
        var rows = new List<int>();

        foreach (var target in targets)
        {
            var mapTerrain = target as MapTerrain;
            var dimension = horizontal ? mapTerrain.cell.j : mapTerrain.cell.i;
            if (!rows.Contains(dimension))
                rows.Add(dimension);
        }

        Transform cameraFollowTarget = null;

        foreach (var rowOrCol in rows)
        {
            var newFX = CreateFX(data);

            var pos = Vector3.zero;
            // The start cell sits on the edge of the grid on the incoming side: top row for N,
            // last column for E, row 0 for S and column 0 for W.
            switch (IncomingDirection)
            {
                case Direction.N:
                    pos = Game.I.grid.GetCellAt(rowOrCol, Game.I.grid.gridSizeY - 1, false).pos;
                    break;
                case Direction.E:
                    pos = Game.I.grid.GetCellAt(Game.I.grid.gridSizeX - 1, rowOrCol, false).pos;
                    break;
                case Direction.S:
                    pos = Game.I.grid.GetCellAt(rowOrCol, 0, false).pos;
                    break;
                case Direction.W:
                    pos = Game.I.grid.GetCellAt(0, rowOrCol, false).pos;
                    break;
            }

            // A small random shift along the travel axis keeps the lanes from starting in a
            // perfectly straight line.
            if (horizontal)
                pos.x += CRandom.I.FloatRangeCosmetic() * 0.25f;
            else
                pos.y += CRandom.I.FloatRangeCosmetic() * 0.25f;

            // Multiplying rather than adding pushes the start outward in proportion to its
            // distance from the grid's local zero: an x of 10 becomes 12 and an x of -10 becomes
            // -12.
            var extraDistance = 1.2f;

            if (horizontal)
                pos.x *= extraDistance;
            else
                pos.y *= extraDistance;

            // The offset is applied in grid-local space first; only then is the world offset added
            // and the depth corrected for the grid.
            pos += Game.I.WorldPos;
            pos = Game.I.grid.FixPosDepthOnGrid(pos);

            var terrainLane = newFX.GetComponent<FXTerrainLane>();
            terrainLane.Initialise(IncomingDirection);

            var move = newFX.GetComponent<Move>();

            newFX.transform.position = pos;
            move.Initialise();

            // Cleared first so this lambda is the only hit handler on the new lane.
            terrainLane.onCreatureHit = null;
            terrainLane.onCreatureHit += creature =>
            {
                // Elder creatures are ignored entirely: no animation, no pick-up, no effects.
                if (creature.IsElder) return;

                creature.SetAnimation(HitCreatureAnim);

                if (PickUpCreatures)
                    terrainLane.AddCreature(creature);

                // Each CreatureEventEffect under the owning EventLogic, inactive ones included,
                // runs as a coroutine on this component for the creature that was hit.
                foreach (var effect in GetComponentInParent<EventLogic>()
                             .GetComponentsInChildren<CreatureEventEffect>(true))
                    StartCoroutine(effect.PerformSingle(creature));
            };
            
            // The middle lane is followed: with 3 lanes that is index 1, with 4 it is index 2.
            // Indices are distinct, so only one lane matches. With no targets, no lane is spawned
            // and null is passed to the camera.
            if (rowOrCol == rows[rows.Count / 2])
            {
                cameraFollowTarget = terrainLane.transform;
            }
        }
        
        yield return Game.I.cameraZoomer.ZoomFollowCO(cameraFollowTarget, true, true);
    }

    /// <summary>
    /// Spawns the horizontal or vertical prefab, feeds it this object's parameter components, and
    /// registers it for deletion when the appearance ends.
    /// </summary>
    private GameObject CreateFX(SSGAData data)
    {
        var newFX = Game.I.specialFXHandler.SpawnFX(horizontal ? specificFXPrefabH : specificFXPrefabV);

        var parametrizedFX = newFX.GetComponent<ParameterizedFX>();
        if (parametrizedFX)
        {
            parametrizedFX.eventLogic = GetComponentInParent<EventLogic>();
            // The FX reads its parameters from this mini animation's game object, so components
            // such as FXBasicParticlesParams must be placed there.
            parametrizedFX.UpdateParameters(gameObject);
        }

        data.spawnedFXsToDeleteAtEndOfAppearance.Add(newFX);

        // Parented under the world transform, which matches the world offset added to the lane
        // position.
        TransformUtils.AssignParent(newFX.transform, Game.I.WorldTransform);
        return newFX;
    }
}
