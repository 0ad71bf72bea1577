/*
 * Test pop-up that moves itself every frame. Awake sets up its floating params and starts a
 * coroutine. Each frame, the coroutine either just refreshes its position, or ping-pongs it
 * between the UI positions of two transforms.
 */
using System.Collections;
using UnityEngine;

public class TestPositionUI : FloatingPopUp {

    [Header("Test positions UI")]
    public bool target1IsUI = false;
    public bool target2IsUI = false;
    public bool pingPong = false;

    public Transform ui1tr;
    public Transform ui2tr;

    void Awake()
    {
        base.Awake();

        SetParams(new FloatParams(
            new Vector3(1f, 1f, 0f),
            new Vector3(1f, 1f, 0f),
            SpritesHandler.Instance.achievementSprite));

        ApplyPositionParams(pars);

        StartCoroutine(KeepMovingCO());
    }

    IEnumerator KeepMovingCO()
    {
        float t = 0;

        // Unassigned targets fall back to two in-game icons. These are looked up once when the
        // coroutine starts, so that UI must exist by then.
        if(ui1tr == null)
        {
            ui1tr = Game.I.researchBarGUI.openButton.iconUI.transform;
        }
        if(ui2tr == null)
        {
            ui2tr = Game.I.ActionsUi.totalPipsUI.iconUI.transform;
        }

        while (true)
        {
            Vector3 worldPos1 = Vector3.zero;
            Vector3 worldPos2 = Vector3.zero;

            // A target whose flag is false stays at the world origin, so the ping-pong then heads
            // toward the UI position of Vector3.zero.
            if (target1IsUI)
            {
                worldPos1 = GetWorldPosFromTransform(ui1tr);
            }
            if (target2IsUI)
            {
                worldPos2 = GetWorldPosFromTransform(ui2tr);
            }
            
            if(!pingPong)
            {
                // In this branch t is not advanced, so enabling ping-pong later resumes the blend
                // where it stopped.
                RefreshPosUI();
                yield return null;
                continue;
            }

            t += Time.deltaTime;

            // PingPong keeps the blend in 0..1 and reverses every second: t=1.5 gives 0.5 on the
            // way back, so a full round trip takes two seconds.
            float pingValue = Mathf.PingPong(t, 1f);

            var uiPos1 = GetUIPosFromWorldPos(worldPos1);
            var uiPos2 = GetUIPosFromWorldPos(worldPos2);

            Vector3 lerpedPos = Vector3.Lerp((Vector3)uiPos1, (Vector3)uiPos2, pingValue);

            SetPosFromUI(lerpedPos, true);

            yield return null;
        }
    }

}
