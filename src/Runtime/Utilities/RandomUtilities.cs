/*
 * Random selection helpers built on CRandom.I: picking several distinct entries, picking one
 * element from lists, arrays and sequences, and choosing by weight. Each helper takes a controlled
 * flag that routes its draws to CRandom's seeded, counted stream or to the cosmetic one.
 * Non-repeating picks work on a copy of the candidates and remove each winner, so it cannot come
 * up again. Weighted picks walk a running sum of weights until it reaches a random target between
 * 0 and the total. ChooseOne and the weighted helpers return default(T) or an empty list on empty
 * input or zero total weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RandomUtilities
{
	public static List<int> RouletteSelectNonRepeating(int n_choose, int n_max, bool controlled = true)
	{
		List<int> list = new List<int>(n_choose);

		List<int> listMax = new List<int>(n_max);

		for(int i = 0; i < n_max; i++)
		{
			listMax.Add(i);
		}

		// When every index is wanted, the result is simply 0..n_max-1 in order, and no random
		// draws are made or counted.
		if(n_choose == n_max)
		{
			for(int i = 0; i < n_choose; i++)
			{
				list.Add(listMax[i]);
			}
			return list;
		}
		else
		{
			for(int i = 0; i < n_choose; i++)
			{
				// Drawing from the shrinking list keeps picks distinct; with n_max 4, a draw of 1
				// takes index 1 and leaves [0, 2, 3] for the next round.
				int i_choose = CRandom.I.Int(listMax.Count, controlled);
				
				list.Add(listMax[i_choose]);

				//Dont pick same one twice
				listMax.RemoveAt(i_choose);
			}
		}
		
		return list;
	}

	/// <summary>
	/// Like the index version, but draws from a copy of the caller's indices, leaving the input
	/// untouched; it expects n_choose to be no larger than that list's count.
	/// </summary>
	public static List<int> RouletteSelectNonRepeating(int n_choose, List<int> in_valid_indices, bool controlled = true)
	{
		List<int> listMax = new List<int>(in_valid_indices);
		List<int> list = new List<int>(n_choose);

		for(int i = 0; i < n_choose; i++)
		{
			
			int i_choose = CRandom.I.Int(listMax.Count, controlled);
			
			
			list.Add(listMax[i_choose]);

			//Dont pick same one twice
			listMax.RemoveAt(i_choose);
		}
			
		
		return list;
	}

	public static List<T> RouletteSelectNonRepeating<T>(int n_choose, List<T> in_list, bool controlled = true, bool allowLess = false)
	{
		// Asking for more items than exist returns a copy of the whole list when allowLess is set,
		// and otherwise logs a warning and returns an empty list.
		if(n_choose > in_list.Count)
		{
			if(allowLess)
			{
				return new List<T>(in_list);
			}
			else
			{
				Debug.LogWarning("Trying to get " + n_choose + " from a list of " + in_list.Count);
				return new List<T>();
			}
		}

		List<T> listMax = new List<T>(in_list);
		List<T> list = new List<T>(n_choose);

		for(int i = 0; i < n_choose; i++)
		{
			// The winner is removed by equality rather than position, so with duplicate values
			// only the first equal copy goes and the others remain pickable.
			T c = ChooseOne(listMax, controlled);
			list.Add(c);

			//Dont pick same one twice
			listMax.Remove(c);
		}
			
		
		return list;
	}

	/// <summary>
	/// Choose a random element from a list
	/// </summary>
	/// <param name="list">The list from which to select</param>
	/// <param name="controlled">Should we use a CRandom</param>
	public static T ChooseOne<T>(this List<T> list, bool controlled = true)
	{
		if(list.Count > 0)
		{
			return list[CRandom.I.Int(list.Count, controlled)];
		}
		return default(T);
	}

	public static T ChooseOne<T>(this T[] list, bool controlled = true)
	{
		if(list.Length > 0)
		{
			return list[CRandom.I.Int(list.Length, controlled)];
		}
		return default(T);
	}
	/// <summary>
	/// Emptiness is checked by starting an enumeration; the element is then fetched with ElementAt,
	/// which walks the collection when it is not a list.
	/// </summary>
	public static T ChooseOne<T>(this ICollection<T> list, bool controlled = true)
	{
		bool nonEmpty = false;
		foreach(T t in list)
		{
			nonEmpty = true;
			break;
		}
		if(!nonEmpty)
		{
			return default(T);
		}

		return list.ElementAt(CRandom.I.Int(list.Count, controlled));
	}

	/// <summary>
	/// The sequence is enumerated for the emptiness check, again by Count() and again by ElementAt,
	/// so it needs to yield the same items on every pass.
	/// </summary>
	public static T ChooseOne<T>(this IEnumerable<T> list, bool controlled = true)
	{
		bool nonEmpty = false;
		foreach(T t in list)
		{
			nonEmpty = true;
			break;
		}
		if(!nonEmpty)
		{
			return default(T);
		}

		return list.ElementAt(CRandom.I.Int(list.Count(), controlled));
	}

	/// <summary>
	/// Expects there to be at least one nonzero weight
	/// </summary>
	public static T WeightedSelect<T>(T[] choices, float[] weights, bool controlled = true)
	{
		float totalWeight = 0;

		foreach(float w in weights)
		{
			totalWeight += w;
		}

		//Empty case
		if(totalWeight == 0)
		{
			return default(T);
		}

		// Weights [1, 0, 3] give a total of 4; a draw of 0.5 gives rnd 2, which exceeds 1 at index
		// 0 and is reached at index 2 (running sum 4), so choice 2 wins about 75% of the time.
		float rnd = CRandom.I.Float(controlled) * totalWeight;

		float currentWeight = 0;

		// choices and weights are paired by index, so weights must be at least as long as choices.
		for(int i = 0; i < choices.Length; i++)
		{
			// Zero weights are skipped so that an rnd of exactly 0 cannot select a zero-weight
			// entry placed before any positive one.
			if(weights[i] == 0.0f)
			{
				continue;
			}
			currentWeight += weights[i];

			if(rnd <= currentWeight)
			{
				return choices[i];
			}
		}

		//Should be unreachable (rounding errors?)
		return default(T);
	}

	/// <summary>
	/// Each weight is computed once into the shared static weightsCache. The second pass reuses
	/// those values, so choices is enumerated twice and must produce the same order both times.
	/// </summary>
	public static T WeightedSelect<T>(IEnumerable<T> choices, Func<T, float> weightFunction, bool controlled = true)
	{
		float totalWeight = 0;

		int i = 0;
		foreach(var entry in choices)
		{
			if(i >= weightsCache.Length)
			{
				// The cache doubles when a sequence outgrows it; starting from 100, 150 entries
				// grow it once, to 200.
				Array.Resize(ref weightsCache, weightsCache.Length * 2);
			}
			weightsCache[i] = weightFunction(entry);
			totalWeight += weightsCache[i];
			i++;
		}

		//Empty case
		if(totalWeight == 0)
		{
			return default(T);
		}

		float rnd = CRandom.I.Float(controlled) * totalWeight;

		float currentWeight = 0;

		// Restarting the counter pairs each item in the second pass with the weight cached for it
		// in the first.
		i = 0;
		foreach(T t in choices)
		{
			var weight = weightsCache[i];
			i++;

			if(weight == 0.0f)
			{
				continue;
			}
			currentWeight += weight;

			if(rnd <= currentWeight)
			{
				return t;
			}
		}

		//Should be unreachable (rounding errors?)
		return default(T);
	}
	/// <summary>
	/// Picks up to n distinct items. Each round re-totals the remaining weights, draws a target,
	/// and removes the winner from copyChoices so it cannot repeat. The result can be shorter than
	/// n.
	/// </summary>
	public static List<T> WeightedSelectN<T>(IEnumerable<T> choices, Func<T, float> weightFunction, bool controlled, int n)
	{
		List<T> final = new List<T>();

		float totalWeight = 0;
		// This first total serves only the early exit when every weight is zero.
		foreach(var w in choices.Select(weightFunction))
		{
			totalWeight += w;
		}

		//Empty case
		if(totalWeight == 0)
		{
			return final;
		}

		var copyChoices = choices.ToList();

		for(int j = 0; j < n; j++)
		{
			if(copyChoices.Count == 0)
			{
				return final;
			}

			totalWeight = 0;

			foreach(var w in copyChoices.Select(weightFunction))
			{
				totalWeight += w;
			}

			//We pick a random weight as target
			float rnd = CRandom.I.Float(controlled) * totalWeight;

			//This is the sum of the weights we have gone over already
			float currentWeight = 0;

			foreach(T t in copyChoices)
			{
				float weight = weightFunction(t);

				if(weight == 0.0f)
				{
					continue;
				}
				currentWeight += weight;

				if(rnd <= currentWeight)
				{
					final.Add(t);
					// The break right after Remove ends the loop before the modified list would be
					// enumerated again, which List<T> rejects.
					copyChoices.Remove(t);

					//Exit from current loop
					break;
					
				}
			}
		}

		return final;
	}

	/// <summary>
	/// Shared by every call of the weight-function WeightedSelect; it starts at 100 entries and is
	/// never shrunk.
	/// </summary>
	private static float[] weightsCache = new float[100];
}
