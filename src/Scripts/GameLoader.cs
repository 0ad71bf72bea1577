using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameLoader : MonoBehaviour 
{
    public static Ref<GameLoader> I;
    
    public GameObject LoadingCanvasGO;
    public Camera camera;
    public LoadingMessage LoadingMessage;
    
    /// <summary>
    /// Set at the end of Start; until then HideIt does nothing, so the loading screen cannot be
    /// dismissed mid-load.
    /// </summary>
    private bool completedFirstLoad;
    
    private IEnumerator Start()
    {
        // Keeps loading running when the window loses focus; the last line of Start replaces this
        // with the configured pause-when-unfocused setting.
        Application.runInBackground = true;
        GConfig.Define();

        if (I.isNull)
        {
            I.Set(this);
        }

        LoadingCanvasGO.SetActive(true);
        camera.gameObject.SetActive(true);
        
        // Lets one frame pass with the loading canvas and camera active before the heavier work
        // starts.
        yield return null;

        NumbersHelper.InitNumbers();
        
        if (PlatformManager.Initialized)
        {
            PlatformManager.Instance.Platform.StartLoadingMode();
        }

        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.05f);
        }

        if (I.isSet)
        {
            I.r.LoadingMessage.SetMessage("Loading LOC");
        }

        yield return LocalizationEngine.CreateContentFromCSVCO(false);
        
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.1f);
        }
        
        yield return LoadSceneCO("Level_World");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.2f);
        }
        yield return LoadSceneCO("Level_Topmost");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.3f);
        }
        yield return LoadSceneCO("Level_InGameUI");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.4f);
        }
        yield return LoadSceneCO("Level_FrontCover");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.5f);
        }
        yield return LoadSceneCO("Level_FrontCoverTop");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.6f);
        }
        yield return LoadSceneCO("Level_IntroArea");
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.7f);
        }
        yield return LoadSceneCO("Level_Audio");
        
        // Pre-awake runs only when Game.PRE_AWAKE_ENABLED is set, between the audio scene and
        // Level Main.
        if (Game.PRE_AWAKE_ENABLED)
        {
            StopWatchHelper.StartWatch("Game PreAwakeCO");
            yield return Game.PreAwakeCO();
            StopWatchHelper.StopWatch("Game PreAwakeCO");
        }
        
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.8f);
        }
        yield return LoadSceneCO("Level Main");
        
        StopWatchHelper.StartWatch("Loader PostAwake");
        
        if (I.isSet)
        {
            I.r.LoadingMessage.SetLoadingPercent(0.9f);
        }
        if (I.isSet)
        {
            I.r.LoadingMessage.SetMessage("Loading PostAwake");
        }
        yield return Game.I.PostAwakeCO();
        StopWatchHelper.StopWatch("Loader PostAwake");
        

        if (PlatformManager.Initialized)
        {
            PlatformManager.Instance.Platform.StopLoadingMode();
        }

        // After post-awake, each active UICanvas, FrontCoverUIPanel and InGameSidesUIPanel gets
        // PostLoadScene, then the interface scalers are reset.
        foreach (var uiCanvas in FindObjectsOfType<UICanvas>())
        {
            uiCanvas.PostLoadScene();
        }
        
        foreach (var frontCoverUIPanel in FindObjectsOfType<FrontCoverUIPanel>())
        {
            frontCoverUIPanel.PostLoadScene();
        }
        
        foreach (var inGameSidesUIPanel in FindObjectsOfType<InGameSidesUIPanel>())
        {
            inGameSidesUIPanel.PostLoadScene();
        }

        Game.I.interfaceRepositioner.ResetAllScalers();
        
        completedFirstLoad = true;
        
        HideIt();
        
        Application.runInBackground = !OConfig.Instance.pauseGameUnfocused;
    }

 
    IEnumerator LoadSceneCO(string sceneName)
    {
        StopWatchHelper.StartWatch("Loader " + sceneName);
        // Falls back to finding a GameLoader in the scene when the static reference is still
        // unset.
        if (I.isNull)
        {
            I.Set(FindObjectOfType<GameLoader>());
        }

        if (I.isSet)
        {
            I.r.SetLoadingMessage($"Loading {sceneName}...");
        }

        if (SceneManager.GetSceneByName(sceneName).isLoaded)
        {
            Debug.LogWarning("[Loading] Scene " + sceneName + " already loaded.");
            yield break;
        }
        Debug.LogWarning("[Loading] Async loading " + sceneName + "...");
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // CheckAsync runs as a separate coroutine alongside the wait on the operation.
        StartCoroutine(CheckAsync(async));
        yield return async;
        Debug.LogWarning("[Loading] Scene " + sceneName + " loaded.");
        StopWatchHelper.StopWatch("Loader " + sceneName);
    }
    
    /// <summary>
    /// Loops until the operation completes, yielding a frame only when
    /// MapController.SCheckFrameElapsed(1f) returns true; otherwise it checks again without
    /// yielding.
    /// </summary>
    private IEnumerator CheckAsync(AsyncOperation async)
    {
        while (async.isDone == false)
        {
            if (MapController.SCheckFrameElapsed(1f))
            {
                yield return null;
            }
        }
    }

    public void SetLoadingMessage(string msg)
    {
        LoadingMessage.SetMessage(msg);
    }

    public void ShowIt()
    {
        // Re-enables the loader object together with its canvas and camera.
        gameObject.SetActive(true);
        LoadingCanvasGO.SetActive(true);
        camera.gameObject.SetActive(true);
    }

    public void HideIt()
    {
        if (!completedFirstLoad) return;
        
        gameObject.SetActive(false);
        LoadingCanvasGO.SetActive(false);
        camera.gameObject.SetActive(false);
    }

}
