/*
 * Shared helpers that highlight creatures, buildings or mixed game elements. Each PulseCycling
 * overload copies its input into a static cache, returns if it is empty, and then does one of two
 * things. When the shift state differs from the invert option, it advances zoomIndex, moves the
 * camera to that one element and pulses it. Otherwise it flags every element to skip desaturation
 * and pulses them together. EnablePulseDesaturated pulses all given elements and turns on the
 * game's desaturation mode, which DisablePulseDesaturated turns off. The game-element overload and
 * EnablePulseDesaturated reuse the same cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PulseUtilities
{
	public static void PulseCycling(IEnumerable<Creature> list, ref int zoomIndex, PulseType pulseType = PulseType.Neutral, bool allowCycling = true)
	{
		pulseCache_creatures.Clear();
		foreach (var c in list)
		{
			pulseCache_creatures.Add(c);
		}

		// Pulse all creatures that produce all this resources
		if (pulseCache_creatures.Count == 0)
		{
			return;
		}

		// Cycles when shift is held XOR invertHighlightToggle is set. Only this creature overload
		// can also opt out through allowCycling.
		if (StaticInput.InputKeep(GameInput.shift, false) != OConfig.Instance.invertHighlightToggle && allowCycling)
		{
			if (pulseCache_creatures.Count > 0)
			{
				// Repeat wraps the advanced index: with 3 elements and zoomIndex 2 it becomes 0.
				// An index left over from a longer list also wraps back into range.
				zoomIndex = (int)Mathf.Repeat(zoomIndex + 1, pulseCache_creatures.Count);
				Game.I.cameraZoomer.MoveTo(pulseCache_creatures[zoomIndex].tr.position, true);
				Game.I.creaturesHandler.Pulse(new[] { pulseCache_creatures[zoomIndex] }, false, true, pulseType);
			}
		}
		else
		{
			foreach (Creature c in pulseCache_creatures)
				c.skipDesaturation = true;

			// In this branch every creature has been flagged, so all of them are pulsed in one
			// call.
			Game.I.creaturesHandler.Pulse(pulseCache_creatures, false, true, pulseType);
		}
	}

	public static void PulseCycling(List<Building> list, ref int zoomIndex, PulseType pulseType = PulseType.Neutral)
	{
		pulseCache_buildings.Clear();
		foreach (Building b in list)
		{
			pulseCache_buildings.Add(b);
		}

		// Pulse all buildings that produce all this resources
		if (pulseCache_buildings.Count == 0)
		{
			return;
		}

		if (StaticInput.InputKeep(GameInput.shift, false) != OConfig.Instance.invertHighlightToggle)
		{
			if (pulseCache_buildings.Count > 0)
			{
				// Same wrapping as the creature overload. Buildings are pulsed through their own
				// handler method.
				zoomIndex = (int)Mathf.Repeat(zoomIndex + 1, pulseCache_buildings.Count);
				Game.I.cameraZoomer.MoveTo(pulseCache_buildings[zoomIndex].tr.position, true);
				Game.I.buildingsHandler.Pulse(new[] { pulseCache_buildings[zoomIndex] }, true, pulseType);
			}
		}
		else
		{
			foreach (Building b in pulseCache_buildings)
				b.skipDesaturation = true;

			Game.I.buildingsHandler.Pulse(pulseCache_buildings, true, pulseType);
		}
	}
	public static void PulseCycling(List<GameElement> list, ref int zoomIndex, PulseType pulseType = PulseType.Neutral)
	{
		pulseCache_ges.Clear();
		foreach (GameElement b in list)
		{
			pulseCache_ges.Add(b);
		}

		// Pulse all game elements that produce all this resources (buildings, creatures, terrains)
		if (pulseCache_ges.Count == 0)
		{
			return;
		}

		if (StaticInput.InputKeep(GameInput.shift, false) != OConfig.Instance.invertHighlightToggle)
		{
			if (pulseCache_ges.Count > 0)
			{
				// Mixed elements are pulsed through the buildings handler's PulseGameElements, in
				// both branches.
				zoomIndex = (int)Mathf.Repeat(zoomIndex + 1, pulseCache_ges.Count);
				Game.I.cameraZoomer.MoveTo(pulseCache_ges[zoomIndex].tr.position, true);
				Game.I.buildingsHandler.PulseGameElements(new[] { pulseCache_ges[zoomIndex] }, true, pulseType);
			}
		}
		else
		{
			// Only Creature, Building and MapTerrain get the flag set. Other GameElement types are
			// pulsed without it.
			foreach (GameElement b in pulseCache_ges)
			{
                var c = b as Creature;
                if (c != null)
                    c.skipDesaturation = true;
                else
				{
					var a = b as Building;
                    if (a != null)
                        a.skipDesaturation = true;
					else
					{
						var t = b as MapTerrain;
                        if (t != null)
                            t.skipDesaturation = true;
					}
				}
			}

			Game.I.buildingsHandler.PulseGameElements(pulseCache_ges, true, pulseType);
		}
	}

	static Coroutine _CompleteDesaturationModeCO;

	static IEnumerator CompleteDesaturationModeCO()
	{
		yield return new WaitForSeconds(2f);

		Game.I.DisableDesaturationMode();
	}

	public static void EnablePulseDesaturated(List<GameElement> list, PulseType pulseType = PulseType.Neutral)
	{
		pulseCache_ges.Clear();
		foreach (GameElement b in list)
		{
			pulseCache_ges.Add(b);
		}

		// Pulse all game elements that produce all this resources (buildings, creatures, terrains)
		if (pulseCache_ges.Count == 0)
		{
			return;
		}

		// Flags every element the same way as the non-cycling branch of the game-element overload,
		// but with no shift check.
		foreach (GameElement b in pulseCache_ges)
		{
			var c = b as Creature;
			if (c != null)
				c.skipDesaturation = true;
			else
			{
				var a = b as Building;
				if (a != null)
					a.skipDesaturation = true;
				else
				{
					var t = b as MapTerrain;
					if (t != null)
						t.skipDesaturation = true;
				}
			}
		}

		Game.I.buildingsHandler.PulseGameElements(pulseCache_ges, true, pulseType);
		// Desaturation mode is turned on after the pulses are issued. An empty list returns
		// earlier and leaves it off.
		Game.I.EnableDesaturationMode();
	}

	public static void DisablePulseDesaturated()
	{
		Game.I.DisableDesaturationMode();
	}

	/// <summary>
	/// Static caches reused across calls. Their contents last only until the next call that clears
	/// them.
	/// </summary>
	static List<Creature> pulseCache_creatures = new List<Creature>();
	static List<Building> pulseCache_buildings = new List<Building>();
	static List<GameElement> pulseCache_ges = new List<GameElement>();
}
