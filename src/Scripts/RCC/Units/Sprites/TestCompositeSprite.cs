/*
 * Test helper that, on each enable, clears the CompositeSprite on the same object and rebuilds it
 * from two inspector-defined layers, adding layer1 before layer2.
 */
using System.Linq;
using UnityEngine;

public class TestCompositeSprite : MonoBehaviour {

	public Sprite[] layer1;
	public bool flat1;
	public int height1;
	public Sprite[] layer2;
	public bool flat2;
	public int height2;

	void OnEnable() {
		var c = GetComponent<CompositeSprite>();
		c.Cleanup();
		var ld1 = new SpriteLayerData();
		ld1.sprites = layer1.ToList();
		ld1.flat = flat1;
		ld1.pxDepth = height1;
		var ld2 = new SpriteLayerData();
		ld2.sprites = layer2.ToList();
		ld2.flat = flat2;
		ld2.pxDepth = height2;
		c.AddLayer(ld1);
		c.AddLayer(ld2);
	}
}
