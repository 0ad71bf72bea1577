/*
 * Draws items without replacement from a bag in which each category appears a set number of times.
 * Once the bag runs out, it is refilled from the definitions. Initialise must come before
 * AddCategory, which must come before the first PickNext. Picks use the given CRandom's controlled
 * stream.
 */
using System.Collections.Generic;

public class RandomPool<T>
{
	private CRandom rnd;

	private List<KeyValuePair<T, int>> definitionList;

	private List<KeyValuePair<T, int>> pickableValuesDict;

	public void Initialise(CRandom rnd)
	{
		this.rnd = rnd;

		definitionList = new List<KeyValuePair<T, int>>();
		pickableValuesDict = new List<KeyValuePair<T, int>>();
	}

	public void AddCategory(T pick, int nValues)
	{
		definitionList.Add(new KeyValuePair<T, int>(pick, nValues));
	}

	public void Refill()
	{
		pickableValuesDict.Clear();

		foreach(var kv in definitionList)
		{
			pickableValuesDict.Add(new KeyValuePair<T, int>(kv.Key, kv.Value));
		}
	}

	public T PickNext()
	{
		if(IsEmpty())
		{
			Refill();
		}

		int capacity = pickableValuesDict.Count;
		// Each remaining category is equally likely whatever its count: with A×3 and B×1, A and B
		// each have a 50% chance on the first pick.
		int i_random = rnd.Int(capacity, true);
		var kv = pickableValuesDict[i_random];
		int n = kv.Value; //How Many
		n--;

		//Remove that entry from the list
		pickableValuesDict.RemoveAt(i_random);

		//If we still have some left (ie if at 0 we dont add)
		if(n > 0)
		{
			// A category with copies left is re-appended at the end, which changes list order but
			// keeps the pick uniform.
			pickableValuesDict.Add(new KeyValuePair<T, int>(kv.Key, n));
		}
		

		return kv.Key;
	}

	public bool IsEmpty()
	{
		if(pickableValuesDict.Count == 0)
		{
			return true;
		}
		
		foreach(var kv in pickableValuesDict)
		{
			if(kv.Value > 0)
			{
				return false;
			}
		}
		return true;
	}
}
