/// <summary>
/// Selection list entry that shows either a creature, with its portrait and own name, or a bare
/// game definition, and keeps whichever it was given in a public field.
/// </summary>
public class CreatureSelectionInstanceUI : GameUIElement
{
    public void SetCreature(Creature c)
    {
        this.Creature = c;
        this.uiPip.SetCreature(c);
        this.nameTextUI.Text = c.OwnName(false);
    }

    public void SetDefinition(GameElementDefinition ged)
    {
        this.Ged = ged;
        this.uiPip.SetDefinition(ged);
    }

    public UIPip uiPip;

    public TextUI nameTextUI;

    public Creature Creature;

    public GameElementDefinition Ged;
}
