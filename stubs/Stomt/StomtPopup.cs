// Stand-in for the Stomt feedback service (Stomt): the feedback widget opens and closes; it draws nothing here. Shown,
// it logs the labels and data that the scene's StomtAPI would send a stomt with, and that its server can't be reached.
using System.Linq;
using UnityEngine;

namespace Stomt
{
    public class StomtPopup : MonoBehaviour
    {
        public bool WidgetOpen { get; private set; }

        public void ShowWidget()
        {
            WidgetOpen = true;
            var api = FindObjectOfType<StomtAPI>();
            Debug.LogWarning("Stomt widget shown (labels: " + string.Join(", ", api.Labels ?? new string[0]) + "; data: "
                + string.Join(", ", api.CustomKeyValuePairs.Select(p => p.Key + ": " + p.Value)) + "): the Stomt server can't be reached, so no stomt can be sent.");
        }

        public void HideWidget() { WidgetOpen = false; }
    }
}
