using UnityEngine.UI;

// The hidden paths of a research still to be chosen: one mark per possible choice of its container.
public class HiddenPathUI : GameUIElement
{
    public Image[] pathImages;

    public BuildingResearchContainer Container { get; private set; }

    public void AssignContainer(BuildingResearchContainer researchContainer)
    {
        Container = researchContainer;
        int nChoices = researchContainer != null ? researchContainer.NChoices : 0;
        for (int i = 0; i < pathImages.Length; i++)
        {
            pathImages[i].SetActive(i < nChoices);
        }
    }
}
