// The alignment of a special state, event trait or VIP. Neutral (also named None/NONE by callers) is the default,
// and as a filter it means "any".
public enum Alignment
{
    Neutral,
    Good,
    Bad,
    Blocking,
    None = Neutral,
    NONE = Neutral
}
