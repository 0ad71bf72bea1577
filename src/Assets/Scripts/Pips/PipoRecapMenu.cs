/*
 * Runs a message panel that lists every pip as a pooled info row, living pips before dead ones.
 * The component is enabled only while the panel is open, so Update runs only then. With a
 * controller, focusingOnPip switches between two modes. In list mode the highlighted row shows a
 * select icon. In row mode, entered with the main button, focus moves inside the row and the close
 * button is disabled; back returns to list mode.
 */
using System.Linq;
using UnityEngine;
using Cat;

public class CreaturesRecapMenu : MonoSingleton<CreaturesRecapMenu>
{
    PipsHandler pipsHandler;
    public MessagePanel panel;
    public CreatureRecapInfoUI creatureInfoUIPrefab;
    PooledList<CreatureRecapInfoUI> creatureInfoUIlist;
    [SerializeField] public ActualContentFitter scrollContentFitter;
    private bool initialised = false;
    public CustomFocusGroup ListFocusGroup;

    public CloseMessageMenuButton CloseMessageMenuButton;
    private bool focusingOnPip = false;
    void Awake()
    {
        panel = GetComponent<MessagePanel>();
        panel.onOpen += HandlePanelOpen;
        panel.onClose += HandlePanelClose;
        // Starting disabled keeps Update from polling input until the panel opens.
        this.enabled = false;

    }
    void HandlePanelOpen()
    {
        this.enabled = true;
        Initialise();
        UpdateValues();
    }

    public void Initialise()
    {
        if (initialised) 
        {
            return;
        }
        initialised = true;
        // The pool is built only once; the initialised flag makes later openings skip this setup.
        creatureInfoUIlist = new PooledList<CreatureRecapInfoUI>(creatureInfoUIPrefab);
        creatureInfoUIPrefab.SetActive(false);
        pipsHandler = Game.I.pipsHandler;
    }

    private void UpdateValues()
    {
        // Freeing all rows first lets each opening reuse pooled rows instead of adding to the
        // previous list.
        creatureInfoUIlist.FreeAll();
        var availablePips = pipsHandler.GetAllPips();
        // The sort key is 1 for living pips and 2 for dead ones, so living pips come first.
        ListUtilities.SortBy(availablePips, p => {
            var index = 0;
            if(p.IsDead()){
                index+=2;
            } else {
                index+=1;
            }
           
            return index;
        });
        foreach (var pip in availablePips) 
        {
            var pipInfoUI = creatureInfoUIlist.Take();
            pipInfoUI.SetCreature(pip);
            pipInfoUI.SetActive(true);
            pipInfoUI.nameTextUI.focusedByController = false;
            pipInfoUI.nameControllerIconUI.SetActive(false);
            pipInfoUI.selectControllerIconUI.SetActive(false);
           
        }
        // The content fitter is triggered after all rows are placed so the scroll area fits the
        // new list.
        scrollContentFitter.Trigger();
    }

    public void Update() {
        if(StaticInput.CurrentInputSystem != InputSystem.Controller) {
            return;
        }
        
        var focused = ListFocusGroup.Current;
        if(focused == null) {
            return;
        }
        var focusedInfoUI = focused.GetComponent<CreatureRecapInfoUI>();
        
        if(!focusingOnPip) {
            // In list mode, only the row under the controller focus shows its select icon.
            foreach(var button in ListFocusGroup.Buttons) {
                var pipInfoUI = button.GetComponent<CreatureRecapInfoUI>();
                if(pipInfoUI == focusedInfoUI) {
                    pipInfoUI.selectControllerIconUI.SetActive(true);
                } else {
                    pipInfoUI.selectControllerIconUI.SetActive(false);
                }
            }
        }

        // Entering a row moves focus into that row's own focus group and swaps its select icon for
        // the name icon.
        if(StaticInput.ButtonMainDown && !focusingOnPip) {
            focusingOnPip = true;
            CloseMessageMenuButton.enabled = false;
            StaticInput.ForceInGameStartFocusOn(focusedInfoUI.FocusGroup);
            focusedInfoUI.nameTextUI.focusedByController = true;
            focusedInfoUI.nameControllerIconUI.SetActive(true);
            focusedInfoUI.selectControllerIconUI.SetActive(false);
        }

        if(StaticInput.InputDown(GameInput.back, false) && focusingOnPip) {
            focusingOnPip = false;
            CloseMessageMenuButton.enabled = true;
            // Leaving a row puts focus back on the list group and re-enables the close button.
            StaticInput.ForceInGameStartFocusOn<CustomFocusUI>(ListFocusGroup, null);
            focusedInfoUI.nameTextUI.focusedByController = false;
            focusedInfoUI.nameControllerIconUI.SetActive(false);

        }

    }

    private void HandlePanelClose()
    {
        // State is reset on close so the next opening starts in list mode with the close button
        // usable.
        focusingOnPip = false;
        CloseMessageMenuButton.enabled = true;
        this.enabled = false;
    }

}
