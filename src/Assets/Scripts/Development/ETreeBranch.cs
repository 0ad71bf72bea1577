using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A node of TestEventTree: an event with, under it, the branches of the events chained from it
/// </summary>
public class ETreeBranch : MonoBehaviour
{
    public ECircleEvent uiEvent;
    public Transform childrenContainer;
    public Image highlightImage;

    [System.NonSerialized] public bool assigned;
    [System.NonSerialized] public ETreeBranch currentParent;

    public void Append(ETreeBranch child, bool assign)
    {
        child.transform.SetParent(childrenContainer != null ? childrenContainer : transform, false);
        child.currentParent = this;
        child.assigned = assign;
    }

    public void Highlight(Color color)
    {
        if (highlightImage != null) highlightImage.color = color;
    }
}
