/*
 * Adds the trait's food to a creature's accepted foods, taking it from the parameters' target
 * reference or else from foodType.
 */
using System.Collections.Generic;

// Eats the target food (from the parameters, else foodType)
public class Eats_CreatureTrait : CreatureTrait
{
    public ResourceType foodType;

    public override string EffectName => "eats";

    public ResourceType TargetFoodResType(int[] pars) => HasTargetDefRef(pars) ? TargetDefRef(pars).GED as ResourceType : foodType;

    public override void UpdateEating(List<ResourceType> yesFood, List<ResourceType> noFood, int[] pars)
    {
        var food = TargetFoodResType(pars);
        if (food == null) return;
        // The food leaves the refused list and joins the accepted one at most once, so repeated
        // calls add no duplicates; a null food changes nothing.
        noFood.Remove(food);
        if (!yesFood.Contains(food)) yesFood.Add(food);
    }
}
