/*
 * Persists a list or array as a count under {k}n and one item per index under {k}{i}. For k =
 * tr5add with two items the keys are tr5addn, tr5add0 and tr5add1. SetValues and GetValues copy
 * items into and out of a private array, so callers get a fresh list or array each time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 	Type must be serializable, bool, string, int or float. WARNING: string might be problematic, not fully tested.
/// </summary>
public class SavedList<V> : AbstractSaveData {
	private string k;
	private int n;
	private V[] v;
	
	public SavedList(string k){
		this.k = k;
	}

	public int Count => n;
	
	public void SetValues(List<V> _fromValues) {
		n = _fromValues.Count;
		v = new V[n];
		
		for (int i = 0; i < n; i++) {
			v[i] = _fromValues[i];
		}
	}
	
	public void SetValues(V[] _fromValues) {
		n = _fromValues.Length;
		v = new V[n];

		for (int i = 0; i < n; i++) {
			v[i] = _fromValues[i];
		}
	}
	
	public void GetValues(out List<V> _toValues) {
		_toValues = new List<V>();

		for (int i = 0; i < n; i++) {
			_toValues.Add(v[i]);
		}
	}

	public void GetValues(out V[] _toValues) {
		_toValues = new V[n];
		
		for (int i = 0; i < n; i++) {
			_toValues[i] = v[i];
		}
	}
	
	public void Save() {
		SS.SetInt(k + "n", n);
		
		// Unlike SavedDict, uint is not in this set, so a list of uint goes through SetSerialized.
		if (typeof(V) == typeof(string) ||
		    typeof(V) == typeof(int) ||
		    typeof(V) == typeof(float) ||
		    typeof(V) == typeof(bool)
		) {
			for (int i = 0; i < n; i++) {
				SS.Set($"{k}{i}", v[i]);
			}
		} else {
			for (int i = 0; i < n; i++) {
				SS.SetSerialized($"{k}{i}", v[i]);
			}
		}
	}
	
	public void Load() {
		// The count is read first and sizes the array that the loops below fill.
		n = SS.GetInt(k + "n");
		v = new V[n];
		
		if (typeof(V) == typeof(string) ||
		    typeof(V) == typeof(int) ||
		    typeof(V) == typeof(float) ||
		    typeof(V) == typeof(bool)
		) {
			for (int i = 0; i < n; i++) {
				v[i] = (V) SS.Get($"{k}{i}");
			}
		} else {
			for (int i = 0; i < n; i++) {
				v[i] = SS.GetSerialized<V>($"{k}{i}");
			}
		}
	}
}
