// Stand-in for Prime31's TouchKit: the pinch and pan recognizers keep their callbacks and fire them when a host feeds
// them a gesture step (Pinch, Pan), in place of the touch screen there is not here.
using System;
using UnityEngine;

public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;

    public float deltaScale { get; private set; }

    public void Pinch(float deltaScale)
    {
        this.deltaScale = deltaScale;
        gestureRecognizedEvent?.Invoke(this);
    }
}

public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPanRecognizer> gestureRecognizedEvent;

    public Vector2 deltaTranslation;
    readonly float minPanDistanceCm;

    public TKPanRecognizer(float minPanDistanceCm = 0.5f) { this.minPanDistanceCm = minPanDistanceCm; }

    public void Pan(Vector2 deltaTranslation)
    {
        this.deltaTranslation = deltaTranslation;
        gestureRecognizedEvent?.Invoke(this);
    }
}
