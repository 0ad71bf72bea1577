// The icon of one worker a building needs, showing the worker's job.
public class WorkerUI : ValuedIconUI
{
    public GameElementDefinition Definition { get; private set; }

    public void Assign(GameElementDefinition def)
    {
        Definition = def;
        iconUI.sprite = def != null ? def.SpecificIcon : null;
    }
}
