using System;

// The game's own state that GameControllerData writes as one serialized object: the end of the story and where the view was.
[Serializable]
public class GameControllerSaveData : ISaveData
{
    public bool gameEnded;
    public bool gameWon;
    public bool postEndGame;
    public bool lostAtLeastOneEvent;

    public int ViewCenterX;
    public int ViewCenterY;

    public string[] encounteredNarrationKeys = new string[0];
}
