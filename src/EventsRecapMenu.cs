/*
 * Fills a message panel with one recap entry per past event prediction, drawing entries from a
 * pool built on a hidden template prefab. Start hooks the panel's onOpen to a rebuild and then
 * rebuilds once. Each rebuild frees every pooled entry before taking one per item of
 * pastPredictionsList.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventsRecapMenu : MonoBehaviour
{
    private MessagePanel panel;
    public PredictionRecapInfoUI predictionPrefab;
    private PooledList<PredictionRecapInfoUI> predictionList;

    private void Start()
    {
        predictionList = new PooledList<PredictionRecapInfoUI>(predictionPrefab);
        predictionPrefab.gameObject.SetActive(false);
        panel = GetComponent<MessagePanel>();
        panel.onOpen += HandlePanelOpen;
        Initialise();
    }





    private void HandlePanelOpen()
    {
        UpdateValues();
    }

    public void Initialise()
    {
        UpdateValues();
    }

    private void UpdateValues()
    {
        predictionList.FreeAll();
        for (int i = 0; i < Game.I.eventController.pastPredictionsList.Count; i++)
        {
            EventPrediction p = Game.I.eventController.pastPredictionsList[i];
            PredictionRecapInfoUI gui = predictionList.Take();
            gui.gameObject.SetActive(true);
            gui.SetPrediction(p);
            gui.gameObject.name = "Recap_Prediction_" + p.GetAvailableName();
        }
    }
}
