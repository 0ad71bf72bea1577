/// <summary>
/// Holds a list of event classes as one loadable asset.
/// </summary>
public class EventClassAssetHolder : LoadableAssetHolder<EventClass>
{
}
