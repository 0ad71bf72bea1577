/*
 * Persists a dictionary as parallel key and value arrays. SetValues snapshots a dictionary and
 * Save writes a count under {k}n and each pair under {k}k{i} and {k}v{i}. Load reads them back,
 * and GetValues refills a target dictionary. For k = rhC with two entries the keys are rhCn,
 * rhCk0, rhCk1, rhCv0 and rhCv1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// V is int, string, float, bool
public class SavedDict<K, V> : AbstractSaveData {
	private string k;
	private int n;
	private K[] ks;
	private V[] vs;

	/// <summary>
	/// True selects the game save system and false the profile one. It is set from the
	/// constructor's saveInBitMask argument, which defaults to true.
	/// </summary>
	private bool useGame;

	protected override ISaveSystem SS {
		get {
			if (!useGame) {
				return Game.I.saveSystemProfile;
			} else {
				return Game.I.saveSystemGame;
			}
		}
	}
	
	//note: typed value Type cannot change
	public SavedDict(string k, bool saveInBitMask = true) {
		this.useGame = saveInBitMask;
		this.k = k;
	}

	public void SetValues(Dictionary<K, V> dict) {
		n = dict.Count;
		ks = new K[n];
		vs = new V[n];

		int i = 0;
		// Pairs are stored in the dictionary's enumeration order; the shared index only ties a key
		// to its value.
		foreach (KeyValuePair<K, V> pair in dict) {
			ks[i] = pair.Key;
			vs[i] = pair.Value;
			i++;
		}
	}

	public void GetValues(Dictionary<K, V> dict) {
		try {
			// The target is emptied first. If Add throws on a duplicate key, the error is logged
			// and the dictionary keeps only the pairs added before it.
			dict.Clear();

			for (int i = 0; i < n; i++) {
				var key = ks[i];
				var val = vs[i];
				dict.Add(key, val);
			}
		} catch (Exception e) {
			Debug.LogError($"LOAD EXCEPTION : {e}");
		}
	}

	public void Save() {
		SS.SetInt(k + "n", n);

		for (int i = 0; i < n; i++) {
			// Keys always go through Set whatever K is; only values choose between Set and
			// SetSerialized.
			SS.Set($"{k}k{i}", ks[i]);
		}

		if (typeof(V) == typeof(string) ||
			typeof(V) == typeof(int) ||
			typeof(V) == typeof(uint) ||
		    typeof(V) == typeof(float) ||
		    typeof(V) == typeof(bool)
		) {
			for (int i = 0; i < n; i++) {
				SS.Set($"{k}v{i}", vs[i]);
			}
		} else {
			for (int i = 0; i < n; i++) {
				SS.SetSerialized($"{k}v{i}", vs[i]);
			}
		}
	}

	public void Load() {
		try {
			n = SS.GetInt(k + "n");
			ks = new K[n];
			vs = new V[n];

			for (int i = 0; i < n; i++) {
				ks[i] = (K) SS.Get($"{k}k{i}");
			}

			if (typeof(V) == typeof(string) ||
			    typeof(V) == typeof(int) ||
			    typeof(V) == typeof(uint) ||
				typeof(V) == typeof(float) ||
				typeof(V) == typeof(bool)
			) {
				for (int i = 0; i < n; i++) {
					vs[i] = (V) SS.Get($"{k}v{i}");
				}
			} else {
				for (int i = 0; i < n; i++) {
					vs[i] = SS.GetSerialized<V>($"{k}v{i}");
				}
			}
		} catch (Exception e) {
			// After a failure, n and the arrays keep whatever was read, with unread slots at their
			// default values.
			Debug.LogError($"Could not load SaveDict {k}:\n{e.Message}");
		}
	}
}
