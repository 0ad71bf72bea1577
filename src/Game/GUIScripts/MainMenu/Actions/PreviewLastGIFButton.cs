/*
 * Menu button that previews the most recent GIF and shows recording and processing indicators
 * driven by MediaHandler GIF events. Awake hides both indicators, subscribes to the four events,
 * and hides the whole button when screenshots are disabled in config. Recording start shows the
 * recording image. Stop swaps it for the processing image, and a saved file hides the processing
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewLastGIFButton : AbstractMenuButton
{
	public Image recordingImage;
	public Image processingImage;
	public MediaHandler mediaHandler;

	public override void Awake()
	{
		base.Awake();

		this.recordingImage.SetActive(false);
		this.processingImage.SetActive(false);

		this.mediaHandler.OnStartRecordingGIF += this.HandleStartRecording;
		this.mediaHandler.OnStopRecordingGIF += this.HandleStopRecording;
		this.mediaHandler.OnPreProcessingDoneGIF += this.HandlePreProcessingDone;
		this.mediaHandler.OnFileSavedGIF += this.HandleFileSaved;

		if (!GConfig.I.enableScreenshots)
			gameObject.SetActive(false);
	}
		
	private void HandleStartRecording()
	{
		this.recordingImage.gameObject.SetActive(true);
	}
	private void HandleStopRecording()
	{
		this.recordingImage.gameObject.SetActive(false);
		this.processingImage.gameObject.SetActive(true);
	}
	private void HandlePreProcessingDone()
	{
	}
	private void HandleFileSaved()
	{
		this.processingImage.gameObject.SetActive(false);
	}

	public override void PerformLogic(bool isOn)
	{
		// Previews through the game-wide media handler, not the mediaHandler field the indicators
		// listen to.
		Game.I.mediaHandler.PreviewLastGif();
	}
}
