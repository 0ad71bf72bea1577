using UnityEngine;

// The logo shown first in the intro, with its message under it, until the title comes.
public class LogoAnimation : MonoBehaviour
{
    public GameObject logoIntroMessage;

    public void Initialise()
    {
        gameObject.SetActive(true);
        if (logoIntroMessage != null) logoIntroMessage.SetActive(true);
    }
}
