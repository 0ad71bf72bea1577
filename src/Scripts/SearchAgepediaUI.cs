/*
 * Search field that, when activated, attaches an EnterText component and sends each text change to
 * the eventopedia's FilterSearch. Once input has started, Update copies the typed text into textUi
 * every frame.
 */
using UnityEngine;

public class SearchAgepediaUI : InteractableUIElement
{
    public TextUI textUi;
    private EnterText enterText;
    
    private bool initialised = false;
    
    public override void Activate()
    {
        base.Activate();
        StartInput();
    }

    public override void Awake()
    {
        // Cleared before base.Awake so the field starts empty.
        textUi.Text = "";
        base.Awake();
    }

    public void StartInput()
    {
        // Each call adds a new EnterText component and subscribes to its changes.
        enterText = gameObject.AddComponent<EnterText> ();
        enterText.Initialise ("", true);
        enterText.onTextChanged += HandleTextChanged;

        initialised = true;
    }

    public override void Update()
    {
        base.Update();

        if (initialised)
        {
            textUi.Text = enterText.GetCurrentText ();
            if (enterText == null)
            {
                HandleTextChanged(textUi.Text);
            }
        }
    }

    private void HandleTextChanged(string text)
    {
        string txt = text;
        
        Game.I.eventopedia.FilterSearch(txt);
    }
}
