// The column of a scale along the events tree, sized and placed by the tree.
public class EventTreeTimelineBotUI : GameUIElement
{
}
