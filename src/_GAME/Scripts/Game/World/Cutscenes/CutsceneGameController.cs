/*
 * Initialises the media handler at start. In play, S grabs a screenshot and G toggles GIF
 * recording.
 */
using UnityEngine;

public class CutsceneGameController : MonoBehaviour
{
    public MediaHandler mediaHandler;

	void Start ()
	{
	    this.mediaHandler.Initialise();
	}
	void Update ()
	{
	    if (Input.GetKeyDown(KeyCode.S))
	    {
	        this.mediaHandler.GrabScreenshot();
	    }

	    if (Input.GetKeyDown(KeyCode.G))
	    {
	        this.mediaHandler.ToggleRecordingGif();
	    }
	}
}
