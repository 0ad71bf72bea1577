using TMPro;
using UnityEngine;

namespace Cat.Localization
{
    // Puts the text of its key on the text of its object, when it starts and when the language changes
    public class uGUILocalization : MonoBehaviour
    {
        public string key = "";

        private void Start()
        {
            Trigger();
        }

        public void Trigger()
        {
            if (string.IsNullOrEmpty(key)) return;
            string text = LocalizationEngine.GetText(key);

            var textUI = GetComponent<TextUI>();
            if (textUI != null)
            {
                textUI.Text = text;
                return;
            }
            var tmp = GetComponent<TMP_Text>();
            if (tmp != null) tmp.text = text;
        }
    }
}
