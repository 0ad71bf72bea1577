/*
 * SpriteLayer wraps one child GameObject and its renderer, an Image in UI or a SpriteRenderer
 * otherwise, and applies a SpriteLayerData to it; SpriteLayerData is the serializable description
 * of a layer. InitComponents must run first, because every setter dereferences the renderer it
 * creates and only one of the two is ever created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SpriteLayer {

	public int variantIndex;

	public SpriteLayerData data;
	public SpriteSwapAnimation ssa;

	public SpriteRenderer sr;
	public Image image;
	public GameObject go;
	public Transform tr;
	public Vector2 startPos;
	bool isUI;

	public void Destroy() {
		GameObject.Destroy(go);
	}

	internal void InitComponents(GameObject go, bool isUI) {
		this.go = go;
		this.tr = go.transform;
		this.startPos = (Vector2)tr.localPosition;
		this.isUI = isUI;
		if (isUI) {
			this.image = go.AddComponent<Image>();
			this.image.raycastTarget = false;
		} else {
			this.sr = go.AddComponent<SpriteRenderer>();
		}
	}

	void SetSprite(Sprite sprite) {
		if (isUI) {
			image.sprite = sprite;
			// Resizes the UI rect to the sprite's own size.
			image.ForceNativeSize();
		} else {
			sr.sprite = sprite;
		}
	}

	public void SetMaterial(Material material) {
		if (SpritesHandler.Instance.TEST_MAC) return;
		if (isUI) {
			image.material = material;
		} else {
			sr.material = material;
		}
	}

	public void SetColor(Color color) {
		if (isUI) {
			image.color = color;
		} else {
			sr.color = color;
		}
	}

	public void ShowLayerData(SpriteLayerData layerData) {
		this.data = layerData;
		if (layerData.variants.HasElements()){
			// With variants, one is picked through CRandom and its index kept in variantIndex;
			// without them the first sprite is shown.
			variantIndex = CRandom.I.IntCosmetic(layerData.variants.Length);
			SetSprite(layerData.variants[variantIndex]);
		} else {
			SetSprite(layerData.sprites[0]);
		}

		// A default, all-zero color counts as unset, so the renderer's color is left unchanged.
		if (layerData.color != default(Color)) {
			SetColor(layerData.color);
		}
	}

	public void SetEnabled(bool b) {
		if (isUI) {
			image.enabled = b;
		} else {
			sr.enabled = b;
		}
	}
}

[System.Serializable]
public class SpriteLayerData {

	public List<Sprite> sprites = new List<Sprite>();

	public int index;
	public Sprite[] variants;

	public bool flat;
	public int pxDepth;

	public int variation;

	public Color color;
	public bool highlightOn;
	public bool highlightOff;
	public bool windy;
	public Vector2Int anim;
	public int animPeriod;
	public Vector2Int offset;
	public PixelAnim PixelAnim;
	public bool shade;

	public string animGroup;

	public bool IsPixelAnimated {
		get {
			// Any non-zero anim vector marks the layer for a PixelAnimation, with anim as its
			// magnitude.
			return anim != Vector2Int.zero;
		}
	}

	public Vector2Int rndOffset;
	public int rndSeed;

	public SpriteLayerData() {}

	public SpriteLayerData(Sprite sprite, int index, int pxDepth = 0, Color color = default(Color)) {
		this.sprites.Add(sprite);
		this.index = index;
		this.pxDepth = pxDepth;
		this.color = color;
	}

	public bool IsSameOrVariationOf(SpriteLayerData otherLD) {
		// Matches on index and animGroup only; string == compares by value, and two null groups
		// count as equal.
		return index == otherLD.index
				&& (animGroup == otherLD.animGroup);
	}
}
