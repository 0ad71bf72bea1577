using System.Collections.Generic;
using UnityEngine;

// by default has order as given by list of keys
public class SavedDictOrdered<K, V> : AbstractSaveData {
	private string key;
	private int n;
	private V[] values;
	
	//note: typed value Type cannot change
	public SavedDictOrdered(string key) {
		this.key = key;
	}
	
	public void SetValues(Dictionary<K, V> dict, List<K> orderedKeyList) {
		n = orderedKeyList.Count;
		values = new V[n];
		
		for (int i = 0; i < n; i++) {
			if (dict.ContainsKey(orderedKeyList[i])) {
				values[i] = dict[orderedKeyList[i]];
			}
		}
	}
	
	public void GetValues(Dictionary<K, V> dict, List<K> orderedKeyList) {
		// assume if the key list is longer than n, it contains loaded keys and n is 0
		for (int i = 0; i < n; i++) {
			if (dict.ContainsKey(orderedKeyList[i])) {
				dict[orderedKeyList[i]] = values[i];
			}
		}
	}
	
	public void Save() {
		SS.SetInt($"{key}_n", n);
		
		if (typeof(V) == typeof(string) ||
		    typeof(V) == typeof(int) ||
		    typeof(V) == typeof(float) ||
		    typeof(V) == typeof(bool)
		) {
			for (int i = 0; i < n; i++) {
				SS.Set($"{key}_{i}", values[i]);
			}
		} else {
			for (int i = 0; i < n; i++) {
				SS.SetSerialized($"{key}_{i}", values[i]);
			}
		}
	}
	
	public void Load() {
		n = SS.GetInt($"{key}_n");
		values = new V[n];
		
		if (typeof(V) == typeof(string) ||
		    typeof(V) == typeof(int) ||
		    typeof(V) == typeof(float) ||
		    typeof(V) == typeof(bool)
		) {
			for (int i = 0; i < n; i++) {
				values[i] = (V) SS.Get($"{key}_{i}");
			}
		} else {
			for (int i = 0; i < n; i++) {
				values[i] = SS.GetSerialized<V>($"{key}_{i}");
			}
		}
	}
}
