// What a gem is matched against: a resource, or a scale
public enum GemFuncType
{
    Res,
    Scale,
}
