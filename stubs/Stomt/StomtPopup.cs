// Stand-in for the Stomt feedback service (Stomt): the feedback widget opens and closes; it draws nothing here.
using UnityEngine;

namespace Stomt
{
    public class StomtPopup : MonoBehaviour
    {
        public bool WidgetOpen { get; private set; }

        public void ShowWidget() { WidgetOpen = true; }

        public void HideWidget() { WidgetOpen = false; }
    }
}
