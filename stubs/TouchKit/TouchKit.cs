// Stand-in for Prime31's TouchKit: the register of gesture recognizers. There is no touch device here, so nothing
// feeds them on its own; a host that has touches to give finds the recognizers in gestureRecognizers.
using System.Collections.Generic;

public class TouchKit
{
    static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

    public static IReadOnlyList<TKAbstractGestureRecognizer> gestureRecognizers => recognizers;

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (!recognizers.Contains(recognizer)) recognizers.Add(recognizer);
    }
}

public abstract class TKAbstractGestureRecognizer { }
