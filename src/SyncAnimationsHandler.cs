/*
 * Advances sprite-swap animations in step, in three speed groups whose tick intervals come from
 * the basic, fast and fastest frame rates in GConfig. Initialise must run first: it fills the
 * speed dictionary and starts a coroutine that ticks every group once per frame. Each group counts
 * down its own cooldown. When the cooldown expires, the group advances all its registered
 * animations with one shared frame index, so they change frames together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SyncAnimations
{
	public float TickTime;
	
	
	private HashSet<IAnimation> animations = new HashSet<IAnimation>();
	/// <summary>
	/// A snapshot of the set is taken at each tick, so animations can register or unregister during
	/// TickNextFrame without changing the collection being looped over.
	/// </summary>
	private List<IAnimation> tmpAnims = new List<IAnimation>();
	private float cooldown;
	private int sharedFrameIndex;
	
	/// <summary>
	/// Empties only the snapshot list; registered animations stay in the set.
	/// </summary>
	public void Clear()
    {
		tmpAnims.Clear();
    }

	public void Tick()
    {
		cooldown -= Time.deltaTime;
		if(cooldown <= 0)
        {
			// The cooldown is reset to the full interval rather than carrying over the overshoot,
			// so a long frame pushes later ticks back.
			cooldown = TickTime;
			tmpAnims.Clear();
			tmpAnims.AddRange(animations);
			for (int i = 0; i < tmpAnims.Count; i++)
			{
				IAnimation animation = tmpAnims[i];
				float timer = animation.GetTimer(Time.time);

				animation.TickNextFrame(timer, sharedFrameIndex);
			}
			sharedFrameIndex++;
			// The index wraps at 100000, at which point animations see it jump back to 0.
			sharedFrameIndex = sharedFrameIndex % 100000;
		}
    }

	public void Add(IAnimation ssa)
    {
		animations.Add(ssa);
    }

	public void Remove(IAnimation ssa)
    {
		animations.Remove(ssa);
	}
}
public class SyncAnimationsHandler : MonoBehaviour, IClearable
{
    private static SyncAnimationsHandler instance;
    static public SyncAnimationsHandler I { get { return instance; } }

    public void Initialise()
    {
        instance = this;
		synchDict[SpriteSwapAnimation.AnimSpeed.basic] = new SyncAnimations() { TickTime = 1f / GConfig.I.basicAnimationFps };
		synchDict[SpriteSwapAnimation.AnimSpeed.fast] = new SyncAnimations() { TickTime = 1f / GConfig.I.fastAnimationFps };
		synchDict[SpriteSwapAnimation.AnimSpeed.fastest] = new SyncAnimations() { TickTime = 1f / GConfig.I.fastestAnimationFps };

		StartCoroutine(SynchAnimsCO());
    }

	public void Clear()
	{
		synchDict[SpriteSwapAnimation.AnimSpeed.basic].Clear();
		synchDict[SpriteSwapAnimation.AnimSpeed.fast].Clear();
		synchDict[SpriteSwapAnimation.AnimSpeed.fastest].Clear();
	}

	public void RegisterAnim(IAnimation ssa, SpriteSwapAnimation.AnimSpeed speed = SpriteSwapAnimation.AnimSpeed.basic)
    {
		if (AnimCursor.VERBOSE)
			Debug.Log(string.Format("REGISTER for {0} speed {1}", ssa, speed));
		
		// A speed with no group throws here; Initialise creates only basic, fast and fastest.
		synchDict[speed].Add(ssa);
	}

	public void UnregisterAnim(IAnimation ssa, SpriteSwapAnimation.AnimSpeed speed = SpriteSwapAnimation.AnimSpeed.basic)
	{
		if (AnimCursor.VERBOSE)
			Debug.Log(string.Format("UNREGISTER for {0} speed {1}", ssa, speed));

		synchDict[speed].Remove(ssa);
	}

	private Dictionary<SpriteSwapAnimation.AnimSpeed, SyncAnimations> synchDict = new Dictionary<SpriteSwapAnimation.AnimSpeed, SyncAnimations>();

	private IEnumerator SynchAnimsCO()
    {
		while(true)
        {
			Tick();
			yield return null;
        }
    }

	private void Tick()
    {
		synchDict[SpriteSwapAnimation.AnimSpeed.basic].Tick();
		synchDict[SpriteSwapAnimation.AnimSpeed.fast].Tick();
		synchDict[SpriteSwapAnimation.AnimSpeed.fastest].Tick();
	}
}
