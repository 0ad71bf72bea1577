/// <summary>
/// Something whose name, description and unlock state the UI can show (tooltips, agepedia): a definition or a trait with its parameters.
/// </summary>
public interface IGEDFeedback
{
    GameElementDefinition GDef { get; }
    string GetPrettyName(bool forceNoColor = false);
    string GetDescription();
    bool IsUnlocked();
}
