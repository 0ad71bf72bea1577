using System;

// The predictions of the EventController as one serialized block (queue, active, past)
[Serializable]
public class EventControllerSerializedData
{
    public EventPredictionData[] predictionsQueueData;
    public EventPredictionData[] predictionsActiveData;
    public EventPredictionData[] predictionsPastData;
}
