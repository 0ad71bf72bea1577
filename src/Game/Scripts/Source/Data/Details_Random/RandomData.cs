/*
 * Records a CRandom's seed and how many draws it has made, so that loading can put the generator
 * back at the same point.
 */
using UnityEngine;

public class RandomData : AbstractSaveData {
	private int seed;
	private int callCount;
	
	public void SetValues(CRandom random) {
		seed = random.Seed;
		callCount = random.CallCount;
	}
	
	public void GetValues(CRandom random) {
		// The state is rebuilt by re-seeding and then discarding callCount Float(true) draws. A
		// count of 500 means 500 calls, so the cost grows with the count.
		random.Initialize(seed);
		
		for (int i = 0; i < callCount; i++) {
			random.Float(true);
		}
	}
	
	public void Save() {
		SS.SetInt("random_seed", seed);
		SS.SetInt("random_call_count", callCount);
	}
	
	public void Load() {
		seed = SS.GetInt("random_seed");
		callCount = SS.GetInt("random_call_count");
	}

	public override string ToString() {
		var me = "";
		
		me += $"SEED {seed}";
		me += $"\nCALL COUNT {callCount}";

		return me;
	}
}
