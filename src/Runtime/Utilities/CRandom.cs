/*
 * Process-wide random source with two streams. Controlled calls draw from a seeded Mersenne
 * Twister and are counted. Cosmetic calls go to UnityEngine.Random and leave the count and seed
 * untouched. Initialize must run before any controlled call, since the twister is created only
 * there. The Nested holder makes the single instance get built lazily on first access.
 */
using System;
using UnityEngine;

public sealed class CRandom
{
	public static bool VERBOSE = false;

	private PCG.MersenneTwister mersenneTwister;

	public CRandom()
	{

	}

	public static CRandom I
	{
		get
		{
			return Nested.instance;
		}
	}

	class Nested
	{
		// Explicit static constructor to tell C# compiler
		// not to mark type as beforefieldinit
		static Nested()
		{
		}

		internal static readonly CRandom instance = new CRandom();
	}

	/// <summary>
	/// Resets only the bookkeeping; the current twister keeps its state.
	/// </summary>
	public void Clear()
	{
		callCount = 0;
		seed = 0;
	}

	public int CallCount
	{
		get
		{
			return callCount;
		}
	}

	/// <summary>
	/// Number of controlled draws since the last Initialize or Clear.
	/// </summary>
	private int callCount;

	private int seed = 0;
	public int Seed
	{
		get
		{
			return seed;
		}
	}

	public void Initialize()
	{
		mersenneTwister = new PCG.MersenneTwister();
		callCount = 0;
		// With no seed given, the twister's own seed is read back, so the same sequence can be
		// replayed through Initialize(seed).
		seed = mersenneTwister.seed;
	}

	public void Initialize(int seed)
	{
		mersenneTwister = new PCG.MersenneTwister(seed);
		this.seed = seed;
		callCount = 0;
	}

	public int Int(int maxValue, bool controlled = true)
	{
		return Int(0, maxValue, controlled);
	}
	public int IntCosmetic(int maxValue)
	{
		return Int(0, maxValue, false);
	}

	public int IntControlled(int minValue, int maxValue)
	{
		return Int(minValue, maxValue, true);
	}
	public int IntCosmetic(int minValue, int maxValue)
	{
		return Int(minValue, maxValue, false);
	}
	public int Int(int minValue, int maxValue, bool controlled = true)
	{
		if (controlled)
		{
			callCount++;
			// The twister is passed maxValue - 1 as its upper bound, while the cosmetic path
			// passes maxValue to Random.Range, whose int overload excludes the maximum.
			return mersenneTwister.Next(minValue, maxValue - 1);
		}
		return UnityEngine.Random.Range(minValue, maxValue);
	}
	public float FloatCosmetic()
	{
		return Float(false);
	}

	public float FloatRangeCosmetic()
	{
		return Float(-1.0f, 1.0f, false);
	}
	public float Float(bool controlled = true)
	{
		if (controlled)
		{
			callCount++;
			return mersenneTwister.NextFloat();
		}

		return UnityEngine.Random.Range(0.0f, 1.0f);
	}

	public float FloatCosmetic(float min, float max)
	{
		return Float(min, max, false);
	}
	public float Float(float min, float max, bool controlled = true)
	{
		if (controlled)
		{
			callCount++;
			// Maps the twister's float onto the range; for min -1 and max 1, a draw of 0.25 gives
			// 0.25 * 2 - 1 = -0.5.
			return mersenneTwister.NextFloat() * (max - min) + min;
		}
		return UnityEngine.Random.Range(min, max);
	}

	public bool RollControlled(float threshold)
	{
		return Roll(threshold, true);
	}
	public bool RollCosmetic(float threshold = 0.5f)
	{
		return Roll(threshold, false);
	}

	public bool Roll(float threshold, bool controlled = true)
	{
		// Succeeds when the draw is at or below threshold, so a threshold of 0.3 passes for about
		// 30% of draws.
		return Float(0.0f, 1.0f, controlled) <= threshold;
	}
}
