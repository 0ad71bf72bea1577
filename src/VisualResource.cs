/*
 * Shows a resource using one of three child objects, chosen by ShowMode through a selector whose
 * element order matches the enum.
 */
using UnityEngine;

public class VisualResource : GameVisualElement
{
	public enum ShowMode {
		Resource,
		Underground,
		Underwater
	}
	
	public SpriteRenderer sprite;
	public GameObject ResourceGO;
	public GameObject UndergroundGO;
	public GameObject UnderwaterGO;

	public Selector<GameObject> Selector;

	public ResourceType ResDef;


	private void Awake()
	{
		Selector = new Selector<GameObject>();
		// The element order must match ShowMode, because SetMode selects by the enum's integer
		// value.
		Selector.Elements.Add(ResourceGO);
		Selector.Elements.Add(UndergroundGO);
		Selector.Elements.Add(UnderwaterGO);
	}

	public void SetMode(ShowMode mode)
	{
		// Each element is activated or deactivated according to the flag the selector passes with
		// it.
		Selector.Select((int)mode, (x, b) =>
		{
			x.SetActive(b);
		});
	}

	public void Set(ResourceType resType, ShowMode mode = ShowMode.Resource)
	{
		ResDef = resType;
		sprite.sprite = resType.sprite;
		SetMode(mode);
	}
}
