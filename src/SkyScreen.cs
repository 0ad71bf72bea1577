using UnityEngine;

/// <summary>
/// The sky above the world, seen when the camera moves up: its back colour, one sky object at a time
/// (a moon, a sun, a rainbow...), clouds, and the god.
/// </summary>
public class SkyScreen : MonoSingleton<SkyScreen>
{
    public BackSky backSky;
    /// <summary> The sky objects, in the order of SkyObjectType. </summary>
    public GameObject[] skyObjects;
    public GameObject clouds;
    public GameObject god;

    public void Initialise()
    {
        HideAll();
    }

    public void ShowSkyObject(SkyObjectType type)
    {
        for (int i = 0; i < skyObjects.Length; i++)
        {
            skyObjects[i].SetActive(i == (int)type);
        }
    }

    public void ShowClouds(bool show)
    {
        clouds.SetActive(show);
    }

    public void ShowGod()
    {
        god.SetActive(true);
    }

    public void HideAll()
    {
        ShowSkyObject(SkyObjectType.NONE);
        ShowClouds(false);
        god.SetActive(false);
        backSky.SetChoice(BackSky.Choice.clear);
    }
}
