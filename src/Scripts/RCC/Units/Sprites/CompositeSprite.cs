/*
 * Builds and manages a stack of child sprite layers, one child GameObject per SpriteLayerData,
 * drawn with a SpriteRenderer in the world or an Image in UI. Initialise sets the UI flag, and it
 * must run before layers are added because CreateLayer and RefreshBaseMaterial branch on it.
 * Adding a layer creates the child, positions it from pixel offsets, attaches any animations, then
 * reassigns materials for all layers. The spriteLayers list is the shared state that the show,
 * animation, material and cleanup methods iterate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompositeSprite : GameVisualElement {

	public List<SpriteLayer> spriteLayers = new List<SpriteLayer>();
	bool isUI;

	public void Initialise(bool isUI) {
		this.isUI = isUI;
	}

	public void AddLayers(List<SpriteLayerData> layerDatas) {
		for (int i = 0; i < layerDatas.Count; i++) {
			var layerData = layerDatas[i];
			AddLayer(layerData);
		}
		RefreshBaseMaterial();
	}

	public SpriteLayer AddLayer(SpriteLayerData layerData) {
		var newLayer = CreateLayer(layerData);
		spriteLayers.Add(newLayer);
		RefreshBaseMaterial();
		return newLayer;
	}

	/// <summary>
	/// layerData.sprites needs at least one entry when no variants are given, since ShowLayerData
	/// then shows sprites[0].
	/// </summary>
	SpriteLayer CreateLayer(SpriteLayerData layerData) {
		int numSprites = layerData.sprites.Count;
		var layer = new SpriteLayer();
		layer.data = layerData;
		var newGO = this.AddNewChildGameObject("Layer");
		var p = tr.position;
		float scaleMultiplier = tr.parent.localScale.x;
		// Example: offset (32, -16) with parent x scale 1 moves the layer 0.5 right and 0.25 down
		// from this element's position.
		p += Vector3.right * (layerData.offset.x * .015625f * scaleMultiplier) + Vector3.up * (layerData.offset.y * .015625f * scaleMultiplier);

		var rndOffset = layerData.rndOffset.x;
		var rndScale = rndOffset*2+1;
		// Random horizontal jitter: rndOffset.x = 2 gives rndScale 5, and rndSeed 13 yields 13 % 5
		// - 2 = 1 pixel, so a non-negative seed stays within -2..2; rndOffset.x = 0 always yields
		// 0.
		var rndOffPx = (layerData.rndSeed % rndScale) - rndOffset;
		p += Vector3.right * (rndOffPx * .015625f * scaleMultiplier);

		if (!isUI) {
			PixelTransform.SetOnGridPosST(newGO, p, layerData.pxDepth * 2);
		} else {
			// UI layers discard the world position, parent scale and jitter and use the raw offset
			// as their local position.
			p = Vector3.right * layerData.offset.x + Vector3.up * layerData.offset.y;
			PixelTransform.SetLocalPosST(newGO, p);
		}

		layer.InitComponents(newGO, isUI);
		layer.ShowLayerData(layerData);

		// A single sprite stays static; two or more become frames of a SpriteSwapAnimation that is
		// enabled at once.
		if (numSprites > 1) {
			layer.ssa = newGO.AddComponent<SpriteSwapAnimation>();
			layer.ssa.usePlayTime = true;
			layer.ssa.frames = new Sprite[numSprites];
			for (int j = 0; j < numSprites; j++) {
				layer.ssa.frames[j] = layerData.sprites[j];
			}
			layer.ssa.animSpeed = SpriteSwapAnimation.AnimSpeed.fastest;
			layer.ssa.speedUp = 2;

			layer.ssa.EnableAnimation();
		}

		if (layerData.IsPixelAnimated) {
			var pa = newGO.AddComponent<PixelAnimation>();
			pa.magnitudo = layerData.anim;
			pa.period = layerData.animPeriod;
			if (Application.isPlaying) pa.StartIt();
		}

		if (Creature.OPTIMIZE_SHADERS)
			MapTerrain.ApplyCorrectMaterial(newGO);

		return layer;
	}

	public void RefreshBaseMaterial(Color recolor = new Color()) {
		// Before the game is ready nothing is assigned, so layers added then keep their default
		// material until a later refresh.
		if (!Game.Ready) return;
		for (int i = 0; i < spriteLayers.Count; i++) {
			var layer = spriteLayers[i];

			// Per-layer priority is UI, then shade, then windy, then the plain base material; with
			// OPTIMIZE_SHADERS the shade and windy cases share one material.
			if (isUI) {
				layer.SetMaterial(Game.I.materialHelper.uiMaterial);
			} else if (layer.data.shade) {
				if (Creature.OPTIMIZE_SHADERS) {
					layer.SetMaterial(Game.I.spritesHandler.SharedGameMaterial);
				} else {
					layer.SetMaterial(Game.I.materialHelper.shadeWorldMaterial);
				}
			} else if (layer.data.windy) {
				if (Creature.OPTIMIZE_SHADERS) {
					layer.SetMaterial(Game.I.spritesHandler.SharedGameMaterial);
				} else {
					layer.SetMaterial(Game.I.materialHelper.windyWorldMaterial);
				}
			} else {
				layer.SetMaterial(SpritesHandler.Instance.TEST_MAC ? Game.I.spritesHandler.matBorderSwap : Game.I.spritesHandler.SharedGameMaterial);
				if (!Creature.OPTIMIZE_SHADERS) MaterialPropUtils.SetMaterialColor(layer.sr, "_Recolor", recolor);
			}
		}
	}

	public void Cleanup() {
		for(int i = 0; i < spriteLayers.Count; i++)
			spriteLayers[i].Destroy();
		spriteLayers.Clear();
	}

	public void CleanupLayer(SpriteLayer layer) {
		layer.Destroy();
		spriteLayers.Remove(layer);
	}

	public void CleanupEditor(Transform trashTr = null) {
		// Unlike Cleanup, this forgets the layers without calling their Destroy and instead
		// removes every descendant transform, skipping this object's own transform, which
		// GetComponentsInChildren also returns.
		spriteLayers.Clear();

		var tChildren = tr.GetComponentsInChildren<Transform>(true);
		for(int i = 0; i < tChildren.Length; i++) {
			var c = tChildren[i];
			if(c == base.transform)
				continue;
			try {
				if(trashTr != null)
					c.SetParent(trashTr);

				if (UnityEngine.Application.isPlaying) {
					GameObject.Destroy(c.gameObject);
				} else {
					GameObject.DestroyImmediate(c.gameObject);
				}
			} catch (Exception e) {
				Debug.LogError(e);
			}
		}
	}

	public void ShowGroup(string groupTag, bool hideOthers = true) {

		for (int i = 0; i < spriteLayers.Count; i++) {
			var layer = spriteLayers[i];
			// Layers with a null or empty animGroup are always shown. Example with groupTag "A":
			// "" and "A" layers are enabled, while a "B" layer is disabled, or left as it was when
			// hideOthers is false.
			bool toShow = string.IsNullOrEmpty(layer.data.animGroup) || layer.data.animGroup.Equals(groupTag);
			if (hideOthers && !toShow) {
				layer.SetEnabled(false);
			} else if (toShow) {
				layer.SetEnabled(true);
			}
		}
	}

	public bool HasGroup(string groupTag) {
		for (int i = 0; i < spriteLayers.Count; i++) {
			if (string.Equals(spriteLayers[i].data.animGroup, groupTag))
				return true;
		}
		return false;
	}

	public void EnableAnim(bool choice, bool isUI) {
		for (int i = 0; i < spriteLayers.Count; i++) {
			var layer = spriteLayers[i];
			if (layer.ssa != null) {
				layer.ssa.EnableAnim(choice);
			}

			if (layer.data.IsPixelAnimated) {
				var pa = layer.go.GetComponent<PixelAnimation>();
				pa.isUI = isUI;
				if (choice) {
					pa.StartIt();
				} else {
					pa.StopIt();
				}
			}
		}
	}

	public void SetMaterial(Material material) {
		if (SpritesHandler.Instance.TEST_MAC) return;
		for (int i = 0; i < spriteLayers.Count; i++) {
			var layer = spriteLayers[i];
			layer.SetMaterial(material);
		}
	}

	public void SetTickSpeed(float speed) {
		for (int i = 0; i < spriteLayers.Count; i++) {
			var layer = spriteLayers[i];
			if (layer.ssa != null)
				layer.ssa.tickSpeed = speed;
		}
	}
}
