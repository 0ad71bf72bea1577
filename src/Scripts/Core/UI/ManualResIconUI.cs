/*
 * Editor-and-runtime helper for icons placed by hand in the manual. In the editor, OnValidate
 * snaps, sizes, renames and colours the icon from its Def, and Update draws debug lines to each
 * ConnectedTo entry. At runtime, Start moves the icon under the nearest PixelUITransform ancestor
 * and builds a coloured dotted line to each active connected icon. GetConnectionColor gives both
 * the editor lines and the runtime lines their colour.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ManualResUI : MonoBehaviour
{
    [FormerlySerializedAs("ResType")] public GameElementDefinition Def;
    public ManualResUI[] ConnectedTo;
    public Image BG, Icon;
    public Color ConnectionColor = Color.white;
    public UIDottedLine LinePrefab;

    /// <summary>
    /// True only for a ResourceType flagged IsTraitOrClass; any other definition type counts as
    /// false.
    /// </summary>
    private bool IsTraitOrClass => Def is ResourceType { IsTraitOrClass: true };

    private void OnValidate()
    {
        if (Def == null) return;
        
        RectTransform rt = GetComponent<RectTransform>();
        // Snaps the position to a 5-unit grid: x = 13 gives 13/5 = 2.6, which rounds to 3, so x
        // becomes 15.
        int snapSize = 5; 
        rt.anchoredPosition = new Vector2(Mathf.RoundToInt(rt.anchoredPosition.x / snapSize) * snapSize, Mathf.RoundToInt(rt.anchoredPosition.y / snapSize) * snapSize);

        // Trait and class icons keep their own size; every other icon is forced to 20×20.
        if (!IsTraitOrClass)
        {
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 20);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);
        }
       
        
        // Prefixes the object name with the first three letters of the definition type, e.g.
        // "CSS_" for a CSSDefinition.
        name = Def.DefType.ToString().Substring(0, 3) + "_" + Def.name;
        if (IsTraitOrClass)
        {
            name = "Class_" + Def.name;
        }

        BG.color = ColorHelper.GameDefColor(Def);
        Icon.AssignSprite(Def.SpecificIcon);
        Icon.ForceNativeSize();
    }

    /// <summary>
    /// Edit-mode only: draws Scene-view lines so the links can be checked while placing icons.
    /// </summary>
    private void Update() {
        if (Application.isPlaying)
            return;

        foreach (ManualResUI target in ConnectedTo) {
            Color connectionColor = GetConnectionColor(target);
            Debug.DrawLine(transform.position, target.transform.position, connectionColor);
        }
    }

    void Start()
    {
        if (!Application.isPlaying)
            return;

        Transform manual = GetComponentInParent<PixelUITransform>().transform;

        // Reparenting puts every icon, and the lines created below, under one shared parent.
        transform.parent = manual;

        foreach (ManualResUI target in ConnectedTo)
        {
            // Inactive targets get no line.
            if (target.gameObject.activeSelf)
            {
                var dottedLine = Instantiate(LinePrefab);
                dottedLine.transform.AssignParent(transform.parent);
                dottedLine.testTr1 = GetComponent<RectTransform>();
                dottedLine.testTr2 = target.GetComponent<RectTransform>();
                // OnEnable is called by hand because both endpoints were still unset when
                // Instantiate created the line.
                dottedLine.OnEnable();
                // The line is moved to the first sibling, so it draws beneath icons already under
                // the parent.
                dottedLine.transform.SetAsFirstSibling();
                Color connectionColor = GetConnectionColor(target);
                foreach (Image image in dottedLine.GetComponentsInChildren<Image>())
                {
                    image.color = connectionColor;
                }
            }
        }
        
        if (IsTraitOrClass)
        {
            // Moved after its own lines, so a trait or class icon draws beneath them.
            transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Targets whose Def is a CSS or BSS definition take that definition's colour. Targets with a
    /// null Def or any other type use ConnectionColor.
    /// </summary>
    private Color GetConnectionColor(ManualResUI connected)
    {
        if (connected.Def != null)
        {
            if (connected.Def.DefType == GameDefinitionType.CSSDefinition ||
                connected.Def.DefType == GameDefinitionType.BSSDefinition)
                return ColorHelper.GameDefColor(connected.Def);
        }

        return ConnectionColor;
    }
}
