/*
 * Edit-mode rig that lays out a BuildingDefinition in the scene and writes scene edits back into
 * it. LoadBuilding puts the smoke, entrance, work and inner pivots at the definition's pixel
 * offsets and hands the definition to the composite sprite. Every Update then goes the other way:
 * it copies pivot positions into the assigned definition and rebuilds its Pieces from child
 * layers. It also numbers optional layer groups, grays out the members the seed does not pick, and
 * filters layers by testShow. Nothing is written until LoadBuilding has set assignedBuilding;
 * OnDrawGizmos outlines the occupied area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Because of ExecuteInEditMode, Update runs while editing, so moving a pivot or layer is copied
/// into the definition asset every frame.
/// </summary>
[ExecuteInEditMode]
public class BuildingCreator : MonoBehaviour
{
	[Header("Testing")]
	public BuildingDefinition TestBuilding;
	public int variationSeed; // to test optional random layers
	public BuildingPiece.ShowType testShow;
	public bool CycleShow;
	public bool UsePieces;
	/// <summary>
	/// The definition currently loaded into the rig and the one Update writes into; comparing it
	/// with TestBuilding tells Update when a reload is needed during play.
	/// </summary>
	[SerializeField, HideInInspector] BuildingDefinition assignedBuilding;
	
	[Header("References")]
	public BuildingCompositeSprite CompositeSprite;
	public Transform EntrancePivot;
	public Transform[] WorkPivots; // replace spots
	public Transform[] WorkPivots2; // add "enabled" spots
	public Transform[] WorkPivots3; // add "busy" spots
	public Transform[] WorkPivots4; // add other spots
	public SpecialFX SmokeFX;
	public Transform[] InnerPivots;
	public Transform Trash;
	
	public void LoadOldComposite()
	{
		CompositeSprite.LoadDefinition(TestBuilding, false, true, 0);
	}

	public void Revalidate()
	{
		LoadBuilding(TestBuilding);
	}

	public void LoadBuilding(BuildingDefinition bDef)
	{
		CompositeSprite.CleanupEditor(Trash);
		assignedBuilding = bDef;
		UsePieces = bDef.UsePieces;
		// Non-piece buildings go through LoadOldComposite and return before any pivot is placed.
		if (!TestBuilding.UsePieces)
		{
			LoadOldComposite();
			return;
		}

		// A definition without pieces gets one piece holding its first sprite, so
		// GenerateFromPieces has something to draw; this needs sprites to have at least one entry.
		if (bDef.Pieces.Length == 0)
		{
			bDef.Pieces = new[]
			{
				new BuildingPiece() { frames = new[] { bDef.sprites[0] } },
			};
		}

		SmokeFX.SetActive(bDef.smokeRate > 0);
		// 0.015625 is 1/64, so a smoke position of (32, 64) pixels lands at (0.5, 1.0) local
		// units.
		SmokeFX.transform.localPosition = bDef.smokePosition * 0.015625f;
		SmokeFX.GetComponent<FXSmoke>().SetSmokeParameters(bDef.smokeRate, bDef.smokeGradient);
		
		EntrancePivot.transform.localPosition = ViewGrid.PixelToWorld(bDef.entranceOffset); 
		// Each pivot array needs at least as many transforms as its offset array. The rest are
		// disabled so spots left from a previous building stay hidden; with 2 offsets and 4
		// pivots, pivots 0 and 1 are placed and shown and 2 and 3 are hidden.
		for (int index = 0; index < bDef.workOffsets.Length; index++)
		{
			WorkPivots[index].transform.localPosition = ViewGrid.PixelToWorld(bDef.workOffsets[index]); 
			WorkPivots[index].SetActive(true);
		}

		for (int index = bDef.workOffsets.Length; index < WorkPivots.Length; index++)
		{
			WorkPivots[index].SetActive(false);
		}

		for (int index = 0; index < bDef.workOffsets2.Length; index++)
		{
			WorkPivots2[index].transform.localPosition = ViewGrid.PixelToWorld(bDef.workOffsets2[index]);
			WorkPivots2[index].SetActive(true);
		}

		for (int index = bDef.workOffsets2.Length; index < WorkPivots2.Length; index++)
		{
			WorkPivots2[index].SetActive(false);
		}

		for (int index = 0; index < bDef.workOffsets3.Length; index++)
		{
			WorkPivots3[index].transform.localPosition = ViewGrid.PixelToWorld(bDef.workOffsets3[index]);
			WorkPivots3[index].SetActive(true);
		}

		for (int index = bDef.workOffsets3.Length; index < WorkPivots3.Length; index++)
		{
			WorkPivots3[index].SetActive(false);
		}
		
		for (int index = 0; index < bDef.workOffsets4.Length; index++)
		{
			WorkPivots4[index].transform.localPosition = ViewGrid.PixelToWorld(bDef.workOffsets4[index]);
			WorkPivots4[index].SetActive(true);
		}

		for (int index = bDef.workOffsets4.Length; index < WorkPivots4.Length; index++)
		{
			WorkPivots4[index].SetActive(false);
		}

		// A null InnerGraphicsPivots hides every inner pivot.
		if (bDef.InnerGraphicsPivots != null)
		{
			for (int index = 0; index < bDef.InnerGraphicsPivots.Length; index++)
			{
				InnerPivots[index].transform.localPosition = ViewGrid.PixelToWorld(bDef.InnerGraphicsPivots[index]);
				InnerPivots[index].SetActive(true);
			}

			for (int index = bDef.InnerGraphicsPivots.Length; index < InnerPivots.Length; index++)
			{
				InnerPivots[index].SetActive(false);
			}
		}
		else
		{
			for (int index = 0; index < InnerPivots.Length; index++)
			{
				InnerPivots[index].SetActive(false);
			}
		}

		// currentDef is set before generating so the generation reads this definition;
		// variationSeed picks the optional layers.
		CompositeSprite.currentDef = assignedBuilding;
		CompositeSprite.GenerateFromPieces(true, variationSeed);
	}

	public void Update()
	{
		// During play, picking another TestBuilding in the inspector reloads the rig, and this
		// frame skips the write-back.
		if (Application.isPlaying && assignedBuilding != TestBuilding)
		{
			Revalidate();
			return;
		}

		// CycleShow works as a one-shot button: it clears itself and advances testShow, wrapping
		// from COUNT back to Always.
		if (CycleShow)
		{
			CycleShow = false;
			testShow++;
			if (testShow == BuildingPiece.ShowType.COUNT)
			{
				testShow = BuildingPiece.ShowType.Always;
			}
		}
		
		BuildingDefinition bDef = assignedBuilding;
		if (bDef == null)
		{
			return;
		}

		// From here on the scene is the source of truth. Offset arrays keep their length and only
		// their entries are overwritten from pivots, so adding a spot means lengthening the array
		// in the definition.
		bDef.UsePieces = UsePieces;
		
		if (bDef.InnerGraphicsPivots != null)
		{
			for (int index = 0; index < bDef.InnerGraphicsPivots.Length; index++)
			{
				bDef.InnerGraphicsPivots[index] = ViewGrid.WorldToPixel(InnerPivots[index].transform.localPosition);
			}
		}
		
		if (bDef.workOffsets != null)
		{
			for (int index = 0; index < bDef.workOffsets.Length; index++)
			{
				bDef.workOffsets[index] = ViewGrid.WorldToPixel(WorkPivots[index].transform.localPosition);
			}
		}

		if (bDef.workOffsets2 != null)
		{
			for (int index = 0; index < bDef.workOffsets2.Length; index++)
			{
				bDef.workOffsets2[index] = ViewGrid.WorldToPixel(WorkPivots2[index].transform.localPosition);
			}
		}

		if (bDef.workOffsets3 != null)
		{
			for (int index = 0; index < bDef.workOffsets3.Length; index++)
			{
				bDef.workOffsets3[index] = ViewGrid.WorldToPixel(WorkPivots3[index].transform.localPosition);
			}
		}
		
		if (bDef.workOffsets4 != null)
		{
			for (int index = 0; index < bDef.workOffsets4.Length; index++)
			{
				bDef.workOffsets4[index] = ViewGrid.WorldToPixel(WorkPivots4[index].transform.localPosition);
			}
		}

		// The smoke position is written back only while smoke is enabled.
		if (bDef.smokeRate > 0)
		{
			bDef.smokePosition = ViewGrid.WorldToPixel(SmokeFX.transform.localPosition);
		}

		bDef.entranceOffset = ViewGrid.WorldToPixel(EntrancePivot.transform.localPosition);
		
		// Pieces are rebuilt from direct children only, in sibling order; children without a layer
		// are skipped and offsets are truncated to whole pixels.
		List<BuildingPiece> pieces = new List<BuildingPiece>();
		
		foreach (Transform child in transform)
		{
			BuildingCreatorLayer layer = child.GetComponent<BuildingCreatorLayer>();
			if (layer == null)
			{
				continue;
			}

			Vector2 offset = layer.Offset;

			BuildingPiece piece = new BuildingPiece()
			{
				frames = layer.Frames,
				variants = layer.Variants,
				offset = new Vector2Int((int)offset.x, (int)offset.y),
				anim = layer.Anim,
				pixelAnim = layer.pixelAnim,
				animPeriod = layer.AnimPeriod,
				optionalIndex = layer.OptionalIndex,
				optionalSequentialIndex = layer.OptionalSequentialIndex,
				optionalN = layer.OptionalN,
				showType = layer.Show,
				windAffected = layer.WindAffected,
				flat = layer.Flat,
				depth = layer.Depth,
			};
			pieces.Add(piece);
		}

		bDef.Pieces = pieces.ToArray();

		// Unlike the loop above, this search includes inactive and nested layers.
		BuildingCreatorLayer[] layers = GetComponentsInChildren<BuildingCreatorLayer>(true);
		Dictionary<int, List<BuildingCreatorLayer>> optionalGroups = new Dictionary<int, List<BuildingCreatorLayer>>();
		
		foreach (BuildingCreatorLayer layer in layers)
		{
			// An OptionalIndex of 0 or less marks a layer that is always present, so it is never
			// grayed.
			if (layer.OptionalIndex > 0)
			{
				if (!optionalGroups.ContainsKey(layer.OptionalIndex))
				{
					optionalGroups[layer.OptionalIndex] = new List<BuildingCreatorLayer>();
				}

				optionalGroups[layer.OptionalIndex].Add(layer);
			}
			else
			{
				layer.GrayOut = false;
			}
		}

		// Layers sharing an OptionalIndex form one group, numbered in the order they were found.
		// Member i is the chosen one when seed % n == i. With 3 members and seed 7, 7 % 3 = 1, so
		// the second stays bright. A negative seed gives a negative remainder, which matches no
		// member.
		foreach (List<BuildingCreatorLayer> group in optionalGroups.Values)
		{
			int n = group.Count;
			for (int i = 0; i < group.Count; i++)
			{
				BuildingCreatorLayer layer = group[i];
				layer.OptionalSequentialIndex = i;
				layer.OptionalN = n;
				bool isOn = (variationSeed % n) == i;
				layer.GrayOut = !isOn;
			}
		}
		
		// Every layer is re-enabled, and then a layer is hidden only when both values are
		// non-default and differ. A Built layer also stays visible when testing Active or
		// Inactive.
		foreach (BuildingCreatorLayer layer in layers)
		{
			layer.SetActive(true);
			if (testShow != default && layer.Show != default)
			{
				if (testShow != BuildingPiece.ShowType.Active || layer.Show != BuildingPiece.ShowType.Built)
				{
					if (testShow != BuildingPiece.ShowType.Inactive || layer.Show != BuildingPiece.ShowType.Built)
					{
						if (layer.Show != testShow)
						{
							layer.SetActive(false);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Draws a yellow box of OccupiedRect centered on the object; half-sizes are truncated to whole
	/// pixels first, so a width of 33 spans -16 to 16.
	/// </summary>
	private void OnDrawGizmos()
	{
		BuildingDefinition bDef = assignedBuilding;
		if (bDef == null)
		{
			return;
		}

		Vector2 occupiedRect = bDef.OccupiedRect;
		Gizmos.color = Color.yellow;
		float x0 = ViewGrid.PixelToWorld((int)(-occupiedRect.x / 2));
		float x1 = ViewGrid.PixelToWorld((int)(occupiedRect.x / 2));
		float y0 = ViewGrid.PixelToWorld((int)(-occupiedRect.y / 2));
		float y1 = ViewGrid.PixelToWorld((int)(occupiedRect.y / 2));
		Gizmos.DrawLine(transform.position + new Vector3(x0, y0), transform.position + new Vector3(x1, y0));
		Gizmos.DrawLine(transform.position + new Vector3(x1, y0), transform.position + new Vector3(x1, y1));
		Gizmos.DrawLine(transform.position + new Vector3(x1, y1), transform.position + new Vector3(x0, y1));
		Gizmos.DrawLine(transform.position + new Vector3(x0, y1), transform.position + new Vector3(x0, y0));

	}
}

/// <summary>
/// Serializable holder for a single keyframe, a pixel position and a duration.
/// </summary>
[Serializable]
public class PixelAnim
{
	[Serializable]
	public class KeyFrame
	{
		public Vector2Int Pos;
		public int Duration;
	}

	public KeyFrame KeyFrames;
}
