/*
 * Lays out a menu panel each time it starts or is enabled. It sets the frame title, links the
 * close button, resets the scale and, for fullscreen menus, sets anchors and size.
 */
using System;
using Cat;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Math = System.Math;

public class UIMenu : MonoBehaviour
{
    public string titleKey;
    public bool isFullscreen;
    public bool noBorder;
    public bool expandsVertically;

    UICornice uiCornice;
    CloseMessageMenuButton closeButton;
    private RectTransform rt;

    void Start()
    {
        FixUI();
    }

    public void OnEnable()
    {
        FixUI();
    }

    public void FixUI()
    {
        // The cornice search includes inactive children, but the close button search below does
        // not. Both results are cached after the first time they are found.
        if (uiCornice == null)
            uiCornice = GetComponentInChildren<UICornice>(true);

        if (uiCornice == null)
        {
            Cat.Debug.LogWarning("Null cornice");
        }
        else
            uiCornice.uiTitle.SetLocKey(titleKey);

        if (closeButton == null)
            closeButton = GetComponentInChildren<CloseMessageMenuButton>();

        if (closeButton != null)
            closeButton.message = GetComponent<MessagePanel>();

        if (rt == null)
            rt = GetComponent<RectTransform>();

        // The scale is reset to one on every layout pass.
        rt.transform.localScale = Vector3.one;

        // The fullscreen layout is applied only when the current screen resolution width is
        // exactly 1920. At other widths the anchors and size are left as they are.
        if (isFullscreen)
            if (Screen.currentResolution.width == 1920)
            {
                rt.pivot = new Vector2(0.5f, 0.5f);

                // A vertically expanding menu stretches to the parent's full height and is 960
                // wide. Otherwise it is a centered 960 by 540 box.
                if (expandsVertically)
                {
                    rt.anchorMin = new Vector2(0.5f, 0);
                    rt.anchorMax = new Vector2(0.5f, 1);
                    rt.sizeDelta = new Vector2(960f, 0f);
                }
                else
                {
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.sizeDelta = new Vector2(960f, 540f);
                }

                // The border inset shrinks both sides by 40. For example, 960 by 540 becomes 920
                // by 500, and 960 by 0 becomes 920 by -40.
                if (!noBorder)
                    rt.sizeDelta = rt.sizeDelta + new Vector2(-40, -40);
            }

        // At any resolution, a fullscreen vertically expanding menu whose height delta is neither
        // -40 nor 0 is forced to -40. A delta of 0 (no border) is left alone.
        if (isFullscreen && expandsVertically)
            if (Math.Abs(rt.sizeDelta.y - -40) > 0.01f)
                if (rt.sizeDelta.y != 0)
                {
                    Vector2 gg = rt.sizeDelta;
                    gg.y = -40;
                    rt.sizeDelta = gg;
                }
    }
}
