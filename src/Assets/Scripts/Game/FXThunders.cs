/*
 * Plays thunder after random waits: a white screen flash and a thunder sound, plus an optional
 * strike object at a random grid point. The first strike fires on the first unpaused frame,
 * because waiting starts false; with continuous off, the component disables itself after that
 * strike.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class FXThunders : MonoBehaviour
{
	public bool continuous = true;
   
    float t = 0;
    float waitTime = 0;
    bool waiting = false;
            
	public bool spawnThunderstrikes;			 	
	public GameObject thunderStrikePrefab;

	public void Update()
	{
        // Paused frames do not advance the wait timer.
        if ( Game.I.PausedFinal ) return;

        if ( waiting )
        {
            t += Time.deltaTime;
            if ( t > waitTime )
            {
                waiting = false;
            }
        }

        if ( ! waiting )
        {
            ShootThunder();
            t = 0;
            // The wait is 5 seconds plus 30 times a cosmetic random value; a value of 0.5 gives 20
            // seconds.
            waitTime = 5 + CRandom.I.FloatCosmetic() * 30;
            waiting = true;

            if ( !continuous )
            {
                enabled = false;
            }
        }
	}

    protected void ShootThunder()
    {
        Game.I.screenFlashGui.FlashGameShort( ColorHelper.White );
		Game.I.audioController.Play("ev_thunder", 0, 0f);
        
		if ( spawnThunderstrikes )
		{
			GameObject thunderStrike = Instantiate( thunderStrikePrefab );

			thunderStrike.transform.position = Game.I.grid.GetRandomInsidePoint();
		}
    }
}
