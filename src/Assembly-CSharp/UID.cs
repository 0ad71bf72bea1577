/*
 * Hands out increasing integer IDs starting at 1; Get returns the current value, then advances.
 */
using UnityEngine;

public class UIDFactory
{
	private int UID_FACTORY = 1;

	public int Current
	{
		get
		{
			return UID_FACTORY;
		}
	}

	public void LoadFactory(int v)
	{
		UID_FACTORY = v;
	}

	public int Get()
	{
		var id = UID_FACTORY;
		UID_FACTORY++;
		return id;
	}

	public void Clear()
	{
		UID_FACTORY = 1;
	}
}
