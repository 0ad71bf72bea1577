/*
 * Menu button that hides itself at wake unless config enables screenshots, and grabs a screenshot
 * when pressed.
 */
using UnityEngine;

public class TakeScreenshotButton : AbstractMenuButton {

	public override void Awake()
	{
		base.Awake();

		if (!GConfig.I.enableScreenshots)
		{
			gameObject.SetActive(false);
		}
	}

	public override void PerformLogic(bool isOn)
	{
		Game.I.mediaHandler.GrabScreenshot();
	}
}
