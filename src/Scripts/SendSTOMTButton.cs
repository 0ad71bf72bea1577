/*
 * On Awake, finds the scene's StomtAPI and StomtPopup, moves the popup to its anchors and hides
 * it. Pressing the button sets two labels and one custom key/value pair on the API, then shows the
 * popup widget.
 */
using Stomt;
using UnityEngine;

public class SendSTOMTButton : AbstractMenuButton
{
    private StomtAPI StomtAPI;
    private StomtPopup StomtPopup;
    
    public override void Awake()
    {
        base.Awake();
        if (StomtAPI == null)
            StomtAPI = FindObjectOfType<StomtAPI>();
        
        if (StomtPopup == null)
            StomtPopup = FindObjectOfType<StomtPopup>();
        
        StomtPopup.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
        StomtPopup.HideWidget();
    }

    public override void PerformLogic(bool isOn)
    {
        StomtAPI.Labels = new string[] { "label1", "label2" };
        StomtAPI.AddCustomKeyValuePair("CustomKey", "Value/Data");
        
        StomtPopup.ShowWidget();
    }
}
