/*
 * Records GIFs and grabs screenshots into one media folder under the persistent data path, and
 * handles the preview button and viewer around each recording. Initialise must run first: it finds
 * the screenshot component in the scene and hooks this object's handlers onto the recorder and
 * viewer. Recorder callbacks only raise flags. Update picks them up, fires the public events and
 * shows the saved message. It then turns the recorder off and, with preview on, loads the saved
 * file into the viewer, whose load callback re-enables the preview button.
 */
using UnityEngine;

public class MediaHandler : MonoBehaviour
{
    public Moments.Recorder gifRecorder;
    public UniGifImage gifViewer;
    public MessagePanel gifViewerPanel;

    public PreviewLastGIFButton previewLastGifButton;
    public bool withPreview = true;

    /// <summary>
    /// Set by the recorder callbacks and cleared by Update, so each finished step is handled once,
    /// in the next Update.
    /// </summary>
    bool gifHasPreProcessed_flag;
    bool gifHasBeenSaved_flag;

    string gifLastFilePath = "";

    public System.Action OnStartRecordingGIF;
    public System.Action OnStopRecordingGIF;

    public System.Action OnPreProcessingDoneGIF;
    public System.Action OnFileSavedGIF;

    private HiResScreenShots hiResScreenShots;
    private string SaveFolder => Application.persistentDataPath + "/media/";

    bool gifIsRecording;

    public void Initialise()
    {
        this.InitScreenshots();
        this.InitGifs();
    }

    public void GrabScreenshot()
    {
        hiResScreenShots.GrabScreenshot();
    }

    private void InitScreenshots()
    {
        hiResScreenShots = FindObjectOfType<HiResScreenShots>();
        hiResScreenShots.SaveFolder = this.SaveFolder;
    }

    private void InitGifs()
    {
        gifRecorder.SaveFolder = this.SaveFolder;
        gifRecorder.OnPreProcessingDone = OnGifProcessingDone;
        gifRecorder.OnFileSaveProgress = OnGifFileSaveProgress;
        gifRecorder.OnFileSaved = OnGifFileSaved;
        gifViewer.OnLoadCompleted = OnPreviewLoadCompleted;
    }

    public void ToggleRecordingGif()
    {
        if (gifIsRecording)
        {
            this.StopRecordingGif();
        }
        else
        {
            this.StartRecordingGif();
        }
    }

    public void StartRecordingGif()
    {
        // Ignored while a recording runs, so the recorder is not restarted and the start event
        // fires once per recording.
        if (gifIsRecording)
            return;

        gifIsRecording = true;
        gifRecorder.SetActive(true);
        gifRecorder.Record();
        Debug.Log("Start gif");
        // The preview button stays disabled from here until OnPreviewLoadCompleted, after the new
        // GIF is saved and loaded.
        if (withPreview)
        {
            previewLastGifButton.SetInteractable(false);
        }

        OnStartRecordingGIF?.Invoke();
    }

    public void StopRecordingGif()
    {
        if (!gifIsRecording)
            return;

        gifIsRecording = false;
        // Save ends the capture; the file path arrives later through OnGifFileSaved, and the
        // recorder is only deactivated in Update after that.
        gifRecorder.Save();
        Debug.Log("Stop gif");

        OnStopRecordingGIF?.Invoke();
    }

    public void ShareLastGif()
    {
    }

    public void PreviewLastGif()
    {
        // Only shows the panel and viewer; the GIF itself was loaded by LoadPreviewLastGif after
        // the last save.
        gifViewerPanel.MoveToTheMiddleFromBot();
        gifViewer.SetActive(true);
    }

    private void LoadPreviewLastGif()
    {
        gifViewerPanel.SetActive(true);
        gifViewer.SetGifFromUrl(gifLastFilePath, true, this.SaveFolder);
    }

    private void OnPreviewLoadCompleted()
    {
        Debug.Log("Preview completed!");
        if (withPreview)
        {
            previewLastGifButton.SetInteractable(true);
        }
    }

    private void Update()
    {
        if (gifHasPreProcessed_flag)
        {
            gifHasPreProcessed_flag = false;
            Debug.Log("Processing done");
            this.OnPreProcessingDoneGIF.Trigger();
        }

        if (gifHasBeenSaved_flag)
        {
            gifHasBeenSaved_flag = false;
            Debug.Log("Saving done");
            this.OnFileSavedGIF.Trigger();
            ShortMessageGUI.AddMessage(Cat.Localization.LocalizationEngine.GetText("msg_gif_saved"), "gif");
            this.gifRecorder.SetActive(false);
            if (withPreview)
            {
                LoadPreviewLastGif();
            }
        }
    }

    private void OnGifProcessingDone()
    {
        gifHasPreProcessed_flag = true;
    }

    private void OnGifFileSaveProgress(int id, float percent)
    {
    }

    private void OnGifFileSaved(int id, string filepath)
    {
        gifLastFilePath = filepath;
        gifHasBeenSaved_flag = true;
    }
}
