using System.Collections.Generic;
using System.Linq;

// A slot of the research tree: it holds one building definition, or a choice between several
// (alternates of a research tag). Once a choice is made, the slot stands for the chosen definition.
public class BuildingResearchContainer
{
    // Choices are saved by definition ID (containerSelectionChoices_DefID) rather than by index.
    public static bool USE_NEW_CONTAINER_LOGIC = true;

    public readonly int Id;
    public BuildingResearchContainer nextContainer; // next slot of the same tag, when alternates come in groups

    private readonly List<BuildingDefinition> definitions; // a slot may hold null definitions
    private BuildingDefinition chosenDefinition;

    private int chosenIndex;

    // 1-based among the unlocked definitions, 0 = none chosen; the research handler keeps it for saving
    public int ChosenIndex
    {
        get => chosenIndex;
        set
        {
            var unlocked = GetAllUnlockedDefinitions();
            chosenIndex = value < 0 || value > unlocked.Count ? 0 : value;
            chosenDefinition = chosenIndex > 0 ? unlocked[chosenIndex - 1] : null;

            var researchHandler = Game.I.researchHandler;
            researchHandler.containerSelectionChoices[Id] = chosenIndex;
            researchHandler.containerSelectionChoices_DefID[Id] = chosenDefinition != null ? chosenDefinition.ID : 0;
        }
    }

    public BuildingResearchContainer(int id, BuildingDefinition def) : this(id, new List<BuildingDefinition> { def }) { }

    public BuildingResearchContainer(int id, List<BuildingDefinition> defs)
    {
        Id = id;
        definitions = new List<BuildingDefinition>(defs);
    }

    public List<BuildingDefinition> GetAllDefinitions()
    {
        return definitions;
    }

    public List<BuildingDefinition> GetAllUnlockedDefinitions()
    {
        return definitions.FindAll(x => x != null && x.IsUnlocked());
    }

    public IEnumerable<GameElementDefinition> GetAllOutputDefinitions()
    {
        return GetAllUnlockedDefinitions().SelectMany(x => x.AllOutputDefinitions).Distinct();
    }

    public BuildingDefinition GetFirstDefinition()
    {
        return definitions.Find(x => x != null);
    }

    public int NChoices => GetAllUnlockedDefinitions().Count;

    public bool AllLocked()
    {
        return NChoices == 0;
    }

    // With a single way to go, the slot is chosen from the start.
    public bool AlreadyChosen => ChosenIndex > 0 || NChoices == 1;

    public bool IsChoiceToBeChosen()
    {
        return !AlreadyChosen && NChoices > 1;
    }

    public BuildingDefinition CurrentDefinition
    {
        get
        {
            if (chosenDefinition != null)
            {
                return chosenDefinition;
            }
            var unlocked = GetAllUnlockedDefinitions();
            return unlocked.Count > 0 ? unlocked[0] : GetFirstDefinition();
        }
    }

    public int ChosenDefID => AlreadyChosen ? CurrentDefinition.ID : 0;

    public int TierIndex => GetFirstDefinition().tierIndex;

    public int SectionIndex => GetFirstDefinition().ResearchSectionIndex;

    public bool IsAnUpgrade()
    {
        var first = GetFirstDefinition();
        return first != null && first.IsAnUpgrade();
    }

    public int IndexOfUnlockedDef(int defID)
    {
        return GetAllUnlockedDefinitions().FindIndex(x => x.ID == defID);
    }

    // index is 1-based among the unlocked definitions (0 clears the choice); force is used when loading.
    public void SelectChoice(int index, bool force)
    {
        if (!force && ChosenIndex > 0)
        {
            return;
        }
        ChosenIndex = index;
    }

    public override string ToString()
    {
        return Id + " [" + definitions.Select(x => x != null ? x.name : "null").ToJoinedString() + "]";
    }
}
