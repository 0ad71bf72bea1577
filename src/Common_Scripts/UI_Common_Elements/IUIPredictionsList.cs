// The list of predictions shown to the player (UIPredictionsList)
public interface IUIPredictionsList
{
    IUIPrediction TodayUIPrediction { get; }
    void RetrieveTodayUIPrediction();
    bool HasPredictionArrivingToday();
}
