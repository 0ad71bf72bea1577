/*
 * End-of-game panel exposed as a static singleton. Its two modes are mutually exclusive: a lost
 * game offers a retry, and a manual quit offers give up instead.
 */
using UnityEngine;

public class EndGameMenu : MessagePanel
{
	public static EndGameMenu I
	{
		get
		{
			return EndGameMenu._instance;
		}
	}

	public override void Awake()
	{
		EndGameMenu._instance = this;
		base.Awake();
	}

	public void SetLostGameQuit()
	{
		this.buttonRetryGo.SetActive(true);
		this.buttonGiveUpGo.SetActive(false);
	}

	public void SetManualQuit()
	{
		this.buttonRetryGo.SetActive(false);
		this.buttonGiveUpGo.SetActive(true);
	}

	private static EndGameMenu _instance;

	public GameObject buttonRetryGo;

	public GameObject buttonGiveUpGo;
}
