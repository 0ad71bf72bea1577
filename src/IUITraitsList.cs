using System.Collections.Generic;

// A UI that lists traits: it is given the traits, and shows itself only when it has some.
public interface IUITraitsList
{
    void AssignTraits(IEnumerable<ParameterizedTrait> traits);
    void CheckShow();
}
