/*
 * Holds an amount of one ResourceType as a max, a current value and a delta. The int constructor
 * and ForceTo set max and current to the same value. SetCurrent refuses negative values and,
 * unless told otherwise, values above max. The Is… members forward to the type, and Merge sums max
 * per type ID across two lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Resource {
	public ResourceType type;
	public int max;
	public int delta;

	[HideInInspector]
	public int current;

	public Resource()
	{
	}

	public Resource( ResourceType _type, int value )
	{
		type = _type;
		SetMax( value );
		SetCurrent( value );
	}

	public Resource( ResourceType _type, float value )
	{
		type = _type;
		// The float form is scaled by 1000 and truncated, so 1.5f becomes 1500 for both max and
		// current.
		SetMax( (int)(value * 1000f) );
		SetCurrent( (int)(value * 1000f) );
	}

	public void ForceTo(int v)
	{
		SetMax(v);
		SetCurrent(v);
	}

	public void SetCurrent( int current, bool canBeMoreThanMax = false )
	{
		// Negative values are ignored rather than clamped, leaving current unchanged.
		if(current < 0) return;
		if ( canBeMoreThanMax )
		{
			this.current = Mathf.Max( current, 0);
		}
		else
		{
			// Above max is logged and ignored; canBeMoreThanMax is the only way to exceed max.
			if(current > max)
			{
				Debug.LogError( "Setting current of resource " + this + " to more than max!");
				return;
			}
			this.current = Mathf.Clamp( current, 0, max );
		}
	}

	public void SetMax ( int max )
	{
		this.max = max;
	}

	public string name
	{
		get
		{
			if (type == null) return "NULL";
			return type.name;
		}
	}

    public void SetToMaximum()
    {
        current = max;
    }


	public override string ToString()
	{
		return string.Format( "{0} {1}/{2}", type != null ? type.ToString() : "NONE", current, max );
	}

	public static Resource Copy( Resource other )
	{
		// Copy takes type, max and delta only; current keeps the default of 0.
		Resource copy = new Resource();
		copy.type = other.type;
		copy.SetMax( other.max );
		copy.delta = other.delta;
		return copy;
	}

	public bool IsProduct()
	{
		return type.IsProduct;
	}

	public bool IsCreature()
	{
		return type.IsCreature;
	}

    public bool IsWildCreature => type.IsWildCreature;

	public bool IsTerrainTrait()
	{
		return type.IsTerrainTrait;
	}

	public bool IsMachine()
	{
		return type.IsMachine;
	}

	public bool IsScale()
	{
		return type.IsScale;
	}

	public bool IsAction()
	{
		return type.IsAction;
	}

	public bool IsScience()
	{
		return type.IsScience;
	}

    public bool IsElderTrait()
    {
        return type.IsElderTrait;
    }

	public bool IsDefined()
	{
		return ObjectUtils.NotNull( type );
	}

    public bool IsDepletionReserve => type.IsDepletionReserve;

    public CreatureDefinition GetRelatedCreatureDefinition()
	{
		return type.GetRelatedCreatureDefinition();
	}

    public static Resource CreateSingle( ResourceType resType )
    {
        Resource res = new Resource();
        res.type = resType;
        // A single unit: max 1 and current 1.
        res.SetMax(1);
        res.SetToMaximum();
        return res;
    }

    public bool MatchesScale( ScaleDefinition scale, bool forLowering )
    {
        if(!IsScale()) return false;
        // The scales GUI handler decides which scale, and which direction, this gem type affects.
        UIScalesHandler.ScaleDelta sd = Game.I.scalesHandlerGUI.GetScaleDeltaForGem(type);
        return sd.Scale == scale && sd.Lowering == forLowering;
    }

	public float GemActionValue
	{
		get
		{
            if(type == null) return 0f;
			var scale = type.RelatedScaleDef;
			// A lower gem gives a positive value, any other gem a negative one; max 2 gives 2 *
			// GemAV or -2 * GemAV.
			bool isLower = type == scale.lowerGem;
			return max * BalanceHelper.GemAV * (isLower ? 1 : -1);
		}
	}
    
    public static List<Resource> Merge(List<Resource> list1, List<Resource> list2, List<Resource> resultList)
    {

        // When list1 is resultList itself, clearing would erase the input, so the merge then works
        // in place.
        if (list1 != resultList)
        {
            resultList.Clear();
            resultList.AddRange(list1);
        }

        foreach (var res in list2)
        {
            // Types are matched by ID, not by reference.
            var sameTypeFirst = resultList.FirstOrDefault(x => x.type.ID == res.type.ID);

            if (sameTypeFirst != null)
            {
                int matchingIndex = resultList.IndexOf(sameTypeFirst);
                // The merged entry is a new Resource whose current equals the summed max, inserted
                // at the old index so order is kept; [A 3] merged with [A 2, B 1] gives [A 5, B
                // 1].
                resultList.Insert(matchingIndex, new Resource(res.type, sameTypeFirst.max + res.max));
                resultList.Remove(sameTypeFirst);
            }
            else
            {
                // Unmatched entries from list2 are added as the same objects, not copies.
                resultList.Add(res);
            }
        }

        return resultList;
    }
}
