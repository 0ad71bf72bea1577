/*
 * Holds Inspector references to the UI pieces of a research tier display: icon lists, an unlock
 * cover, a points popup, images and a demo-lock object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchTierPivot : MonoBehaviour {
    public GameDefListUI buildCostIconUIs;
    public GameDefListUI UnlockCover;
    public GameObject UnlockCoverTextGo;
    public ResearchTierPointsPopUp pointsPopUp;
     
    public Image bgMainUI;
    public Image backImageUI;

    public GameObject LockedInDemoGo;
}
