// Which part of an element's gems is counted (ALL sums every source)
public enum GemSourceType
{
    ALL,
    Production,
    SS,
    Traits,
    VIP,
    Dead,
}
