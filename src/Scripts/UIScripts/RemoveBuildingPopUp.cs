/*
 * World-space pop-up tied to a building. Update tests a mouse click against the collider bounds,
 * and when the game can act it deselects building placement, toggles, and, if the object is still
 * active, plays a short scale pulse. SetActivated and SetDeactivated swap the displayed sprite.
 */
using System;
using System.Collections;
using UnityEngine;

public class RemoveBuildingPopUp : GameUIElement
{
    public void Initialise(Building building)
    {
        this.building = building;
    }

    private void Update()
    {
        // Both the bounds and the mouse world point are flattened to z 0, so the containment test
        // is two-dimensional.
        Bounds bounds = base.GetComponent<Collider>().bounds;
        bounds.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
        Vector3 vector = Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
        vector.z = 0f;
        if (Input.GetMouseButtonDown(0) && bounds.Contains(vector) && Game.I.CanAct())
        {
            Game.I.BuildingPlacementHandler.HideAndDeselect(false);
            this.Toggle();
            if (this.gameObject.activeSelf)
            {
                base.StartCoroutine(this.PulseRoutine());
            }
        }
    }

    public void Toggle()
    {
    }

    public void SetDeactivated()
    {
        this.spriteRenderer.sprite = this.deactivatedSprite;
    }

    public void SetActivated()
    {
        this.spriteRenderer.sprite = this.activatedSprite;
    }

    /// <summary>
    /// The scale goes from start up to 1.75x and back over 0.1 s: t=0 gives factor 1 (start), t=0.5
    /// gives 0 (1.75x), t=1 gives start again. The final assignment restores the exact start,
    /// because t can overshoot 1.
    /// </summary>
    private IEnumerator PulseRoutine()
    {
        Vector3 start = this.spriteRenderer.transform.localScale;
        Vector3 end = start * 1.75f;
        float t = 0f;
        float period = 0.1f;
        while (t < 1f)
        {
            t += Time.deltaTime / period;
            this.spriteRenderer.transform.localScale = Vector3.Lerp(end, start, Mathf.Abs(t - 0.5f) * 2f);
            yield return null;
        }
        this.spriteRenderer.transform.localScale = start;
        yield break;
    }

    public Sprite activatedSprite;

    public Sprite deactivatedSprite;

    public SpriteRenderer spriteRenderer;

    private Building building;
}
