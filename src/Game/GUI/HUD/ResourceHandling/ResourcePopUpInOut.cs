using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource pop-up for production inputs and outputs. It turns a back image on and off along with
/// Show and Hide, and changes its color state: PopOn sets Enabled, PopOff sets GrayedOut, and
/// PopOnABit sets Enabled, waits the configured period, then returns to Default. The isPoppedOn
/// flag makes each change happen only from the matching state, so popping off does nothing unless
/// the pop-up was popped on. The enabled color comes from the production type.
/// </summary>
public class ResourcePopUpInOut : ResourcePopUp
{
    public Image backUI;
    public ActualContentFitter TextFitter;

    public void TriggerFitter()
    {
        // Padding is 5 with the default font and 10 with any other font.
        TextFitter.paddingWidth = OConfig.Instance.font == FontChoice.Default ? 5 : 10;

        TextFitter.Trigger();
    }

    private bool isPoppedOn;

    public override void Hide()
    {
	    backUI.enabled = false;
	    base.Hide();
    }

    public override void Show()
    {
	    backUI.enabled = true;
	    base.Show();
    }

    public void SetProductionType(ProductionType productionType)
    {
	    switch (productionType)
	    {
		    // Types not listed leave the enabled color as it was.
		    default: return;

		    case ProductionType.Products:
		    case ProductionType.Machines:
		    case ProductionType.ElderTraits:
		    case ProductionType.Task:
			    enabledColor = PulseColor.GREEN;
			    break;

		    case ProductionType.Creatures:
			    enabledColor = PulseColor.YELLOW;
			    break;
		    
		    case ProductionType.Scales:
			    enabledColor = PulseColor.BLUE;
			    break;
	    }
    }

    public void PopOnABit()
    {
	    if (!gameObject.activeInHierarchy)
	    {
		    gameObject.SetActiveFast(true);
	    }
	    
        // Checked again because activating the object is not enough when a parent is inactive, and
        // starting a coroutine then would fail.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PopOnABitCO());
        }
    }
    
    public void PopOn(bool affectBackUI = false)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PopOnCO(affectBackUI));
        }
    }

    public void PopOff(bool affectBackUI = false)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(PopOffCO(affectBackUI));
    }

    IEnumerator PopOnABitCO()
    {
        yield return StartCoroutine(PopOnCO());

        yield return new WaitForSeconds(GConfig.I.inOutProdWaitPopPeriod);

        yield return StartCoroutine(PopDefaultCO());
    }

    /// <summary>
    /// There is no real yield here, so the state change happens at once inside the StartCoroutine
    /// call.
    /// </summary>
    IEnumerator PopOnCO(bool affectBackUI = false)
    {
	    if (isPoppedOn)
	    {
		    yield break;
	    }

	    SetColorState(ColorState.Enabled);
	    isPoppedOn = true;
    }

    IEnumerator PopDefaultCO()
    {
	    if (!isPoppedOn)
	    {
		    yield break;
	    }

	    SetColorState(ColorState.Default);
	    isPoppedOn = false;
    }

    IEnumerator PopOffCO(bool affectBackUI = false)
    {
	    // Graying out requires a prior pop-on; from the default state this does nothing.
	    if (!isPoppedOn)
	    {
		    yield break;
	    }

	    SetColorState(ColorState.GrayedOut);
	    isPoppedOn = false;
    }
}
