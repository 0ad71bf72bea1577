/*
 * Shows or hides a GUI element after a delay using a timer t. The timer counts up toward showing
 * while direction is 1 and the mouse is still, and counts down otherwise. StartChecking enables
 * the component so Update runs each frame, and StopChecking disables it. ShowingOn and ShowingOff
 * set the direction. A button press, or leaving play time when shownInMenu is off, resets the
 * timer to zero. CheckHideCallback can force a hide. OnShow and OnHide fire only when the shown
 * state actually flips.
 */
using System;
using UnityEngine;

public class AutoHidingGUI : MonoBehaviour
{
    public bool shownInMenu;
    
    public bool autoStart;
    
    public bool immediate;

    public bool verbose;

    public GameUIElement guiElement;

    private float t;
    private int direction = -1;
    /// <summary>
    /// Starts true so that the first hide pass really calls guiElement.Hide and OnHide.
    /// </summary>
    private bool isShown = true;

    public Func<bool> CheckHideCallback;

    public Action OnShow;
    public Action OnHide;

    private static float TimeToAppear => GConfig.I.autoHidingAppearDelay;

    private static float TimeToDisappear => GConfig.I.autoHidingDisappearDelay;

    private void Start()
    {
        if (autoStart) StartChecking();
    }

    public void StartChecking()
    {
        gameObject.SetActiveFast(true);
        enabled = true;
    }

    public void StopChecking()
    {
        enabled = false;
    }

    public void ShowingOn()
    {
        direction = 1;
    }
    
    public void ShowingOff()
    {
        direction = -1;
    }

    private void Update()
    {
        float especificTimeToAppear = TimeToAppear;
        float especificTimeToDisapear = TimeToDisappear;
        
        if (immediate)
        {
            especificTimeToAppear = 0;
            especificTimeToDisapear = 0;
        }
        
        if (!StaticInput.IsMouseMoving())
        {
            t += Time.deltaTime * direction;
        }
        else
        {
            if (verbose) Debug.Log("Mouse is moving!");
            // Mouse movement counts the timer down whatever the direction, so showing waits until
            // the mouse rests.
            t += Time.deltaTime * -1;
        }

        if (StaticInput.ButtonAnyDown)
        {
            t = 0;
            
            if (verbose) Debug.Log("Button any down!");
        }

        if (!shownInMenu)
        {
            if (!Game.I.IsPlayTime())
            {
                if (verbose) Debug.Log("Not in play time");
                
                t = 0;
            }
        }
        
        // Example: with an appear delay of 0.5 and a disappear delay of 2, t stays within 0..2.
        // Once shown, t jumps to 2, so after ShowingOff hiding takes 2 seconds of countdown.
        t = Mathf.Clamp(t, 0, Mathf.Max(especificTimeToAppear, especificTimeToDisapear));

        if (verbose) Debug.Log($"Showing time: {t}");
        
        if (direction == 1 && t >= especificTimeToAppear)
        {
            if (!isShown)
            {
                guiElement.Show();
                
                OnShow.Trigger();
            }
                
            isShown = true;
            t = especificTimeToDisapear;
            return;
        }

        // && binds tighter than ||, so a true callback hides even while direction is 1 and the
        // appear delay has not been reached.
        if (direction == -1 && t <= 0 || CheckHideCallback != null && CheckHideCallback())
        {
            if (isShown)
            {
                guiElement.Hide();

                OnHide.Trigger();
            }
            
            isShown = false;
        }
    }
}
