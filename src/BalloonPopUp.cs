/*
 * Speech balloon shown over a creature. GetInstance builds one from the SpeakBalloonPopUp
 * resource. Init binds it to a creature and sets the shared game material, and must run before
 * ShowBalloon, which reads that creature. ShowBalloon hides the balloon for the none type;
 * otherwise it shows it and plays an animation named after the type. Icon balloons show the given
 * icon on the larger balloon sprite, and every other type uses the small sprite. ToAudio
 * separately maps a balloon type to the sound that goes with it.
 */
using System.Collections.Generic;

using UnityEngine;

public class BalloonPopUp : GameVisualElement
{
    public SpriteSwapAnimator ssAnimator;

    public SpriteRenderer iconSR;

    public SpriteRenderer balloonSR;

    private Creature creature;

    public Sprite balloonSmall;

    public Sprite balloonLarger;

    public void Init(Creature creature)
    {
        this.creature = creature;

        balloonSR.sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
        iconSR.sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
        
        // When shader optimisation is on, both renderers get body colour index 0 on the shared
        // material.
        if (Creature.OPTIMIZE_SHADERS)
        {
            SpritesHandler.Instance.SetPipBodyColorIndex(balloonSR, 0);
            SpritesHandler.Instance.SetPipBodyColorIndex(iconSR, 0);
        }
    }
    public static BalloonPopUp GetInstance()
    {
        return ((GameObject)Instantiate(Resources.Load("SpeakBalloonPopUp"), Vector3.zero,
            Quaternion.identity)).GetComponent<BalloonPopUp>();
    }

    /// <summary>
    /// Caches enum names so ShowBalloon converts each type to a string only once; the cache is
    /// shared by every balloon.
    /// </summary>
    public static Dictionary<SpeakBalloonType, string> typeToString = new Dictionary<SpeakBalloonType, string>();

    public void ShowBalloon(SpeakBalloonType type, Sprite icon = null)
    {
        // Does nothing, not even a hide, while the creature's info UI is shown.
        if (creature.infoUI.IsShown()) return;
        
        if (type == SpeakBalloonType.none)
        {
            Hide();
            return;
        }
        
        Show();

        if (type == SpeakBalloonType.icon)
        {
            iconSR.sprite = icon;
            iconSR.enabled = true;

            balloonSR.sprite = balloonLarger;
        }
        else
        {
            iconSR.enabled = false;
            balloonSR.sprite = balloonSmall;
        }

        
        if (!typeToString.TryGetValue(type, out var str))
        {
            str = type.ToString();
            typeToString.Add(type, str);
        }
        
        // The animator state is looked up by the type's name; for example, angry plays the state
        // named "angry".
        ssAnimator.Play(str);
    }

    public static AudioID ToAudio(SpeakBalloonType sType)
    {
        AudioID a = AudioID.none;

        switch (sType)
        {
            case SpeakBalloonType.none:
                a = AudioID.none;
                break;
            case SpeakBalloonType.angry:
                a = AudioID.angry;
                break;
            case SpeakBalloonType.death:
                a = AudioID.scared;
                break;
            case SpeakBalloonType.surprise:
                a = AudioID.scared;
                break;
            case SpeakBalloonType.babble:
            case SpeakBalloonType.talk:
                a = AudioID.babble;
                break;
            case SpeakBalloonType.sleep:
                a = AudioID.sleep;
                break;
            case SpeakBalloonType.speechless:
                a = AudioID.mumble;
                break;
            case SpeakBalloonType.sing:
                a = AudioID.sing;
                // A cosmetic random roll with 0.5 can switch singing to whistling.
                if (CRandom.I.RollCosmetic(0.5f))
                {
                    a = AudioID.whistling;
                }
                
                break;
            case SpeakBalloonType.love:
            case SpeakBalloonType.yes:
                a = AudioID.yes;
                break;
            case SpeakBalloonType.no:
                a = AudioID.no;
                break;
            case SpeakBalloonType.happy:
                a = AudioID.yes;
                break;
            case SpeakBalloonType.sad:
                a = AudioID.sad;
                break;
            // question keeps AudioID.none, while any type not listed here falls back to babble.
            case SpeakBalloonType.question:
                break;
            default:
                a = AudioID.babble;
                break;
        }

        return a;
    }
}
