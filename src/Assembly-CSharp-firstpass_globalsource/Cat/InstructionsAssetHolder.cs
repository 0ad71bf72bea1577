/// <summary>
/// Holds a list of instruction messages as one loadable asset.
/// </summary>
public class InstructionsAssetHolder : LoadableAssetHolder<InstructionMessage>
{
}
