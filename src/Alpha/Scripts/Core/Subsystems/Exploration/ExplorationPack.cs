/*
 * ScriptableObject asset, creatable from Unity's Create menu, holding one expedition's terrain,
 * duration, explorer count, success chance, costs and pool of possible results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Age.Exploration {
    [Serializable, CreateAssetMenu]
    public class ExplorationPack : ScriptableObject {
        public TerrainDefinition targetTerrain;
        public Direction targetDirection;
        public float successRatio;
        public int durationDays;
        public int nPips;
        public List<PackCost> costs;
        public List<PackResult> possibleResults;
    }
}
