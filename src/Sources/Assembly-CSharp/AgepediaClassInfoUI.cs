/*
 * Fills the encyclopedia page for a worker class. It shows the food the class eats and, when it
 * applies, that the class stops working while hungry. A training section appears only for classes
 * promoted from another class.
 */
using UnityEngine;

public class AgepediaClassInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;

    public InfoContainerUI trainingCostUI;

    public ActionCostUI trainingActionCostUI;

    public void SetDefinition(ClassDefinition classDef)
    {
        this.generalUI.SetTitle("general", "info_class_general", true);
        this.generalUI.AddItemWPrefix(classDef.EatenFood, LocKey.Empty, null, new LocKey("info_class_eatenfood"));

        if (classDef.NotWorkingWhileHungry)
        {
            this.generalUI.AddItem(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.JobDefinition), new LocKey("info_class_hunger"), LocKey.Empty, 0);
        }
        this.trainingCostUI.SetTitle("promoteclass", "info_class_training", true);
        // Without a class to promote from, the whole training section is hidden. In that case the
        // action-cost widget is neither enabled nor filled.
        if (classDef.promotingFrom.NotNull())
        {
            this.trainingCostUI.AddItemWPrefix(classDef.promotingFrom, LocKey.Empty, null, new LocKey("info_class_promotingfrom"));
            this.trainingActionCostUI.SetActive(true);
            this.trainingActionCostUI.SetActionCost(classDef.trainingCost);
        }
        else
        {
            this.trainingCostUI.SetActive(false);
        }
    }
}
