using System;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public class ActionsUISingle : ValuedIconUI
{
    public TextUI text2;
    public TextUI text3;
    public bool hideIfZero;
    public bool hideAlways;

    public Action OnClick;

    private int lastTotal = -1;
    bool wasShownOnce;

    public ActionButton[] actionButtons;

    public CountFilter filter;
    public ActionsDictUI dictUI;

    //Hold action
    float holdTime = 0f;
    bool triggeredHoldAction = false;

    public override void Activate()
	{
		if (iconUI != null)
        {
			Pulse();
        }
		OnClick?.Invoke();
    }

	//	For Pips UI better so it has a 1 with background and an orange 0. Also works with only a first text UI visible
	public void SetSeparated(int v1, int v2, int v3)
    {
		int total = v1 + v2 + v3;
		CheckHiding(total);
		if (!go.activeSelf)
			return;

		lastTotal = -1;
		textUI.Text = NumbersHelper.numbers[v1];
		text2.Text = NumbersHelper.numbers[v2];
		text3.Text = NumbersHelper.numbers[v3];
		text2.Show();
		text3.Show();
    }

	public int LastTotal { get { return lastTotal; } }

	public void SetTotal(int total)
    {
		CheckHiding(total);
		if (lastTotal == total)
			return;

		lastTotal = total;
		textUI.Text = NumbersHelper.numbers[total];
		if (ObjectUtils.NotNull(text2))
			text2.Hide();
		if (ObjectUtils.NotNull(text3))
			text3.Hide();
	}

	void CheckHiding(int total)
	{
		// Hide If Always
		if (this.hideAlways)
		{
			this.SetActive(false);
			return;
		}
		// Hide If Zero 
		if (this.hideIfZero && total == 0 && this.wasShownOnce == false)
		{
			this.SetActive(false);
			return;
		}
		else
		{
			this.wasShownOnce = true;
			this.SetActive(true);
			return;
		}
	}

	/// <summary>
	/// Forces this UI to ignore the rules and show up
	/// </summary>
	public void ForceShow()
	{
		this.wasShownOnce = true;
		this.SetActive(true);
	}

	public void Clear()
    {
		wasShownOnce = false;
		this.SetActive(false);
    }

	//Add hold action
	public override void ActivateUp()
    {
        base.ActivateUp();
		if (triggeredHoldAction == false)
		{
			//if we didn't trigger a hold action on this action, then we can activate the result
			if (filter != null && filter.canPulse)
			{
				dictUI.Pulse(filter.key, PulseType.Neutral, false);
			}
		} else
        {
			//clear any pulsing
			PulseUtilities.DisablePulseDesaturated();
		}
		//make sure to always clear the state on this UI
		holdTime = 0f;
		isHolding = false;
		triggeredHoldAction = false;
	}

	public override void Update()
	{
		base.Update();
        if (isHolding)
        {
            holdTime += Time.deltaTime;
            if (!triggeredHoldAction && holdTime > OConfig.Instance.uiHoldTime)
            {
				//we are holding so trigger an action
				triggeredHoldAction = true;
				if (filter != null && filter.canPulse)
				{
					dictUI.Pulse(filter.key, PulseType.Neutral, true);
				}
			}
        }
	}
}
