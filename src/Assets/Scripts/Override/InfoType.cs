/// <summary>
/// Picks between two kinds of text: a name or a description.
/// </summary>
public enum InfoType
{
    Name,
    Description
}
