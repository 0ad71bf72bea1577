using System;
using System.Collections.Generic;

// What the EventController saves whole ("EventController_SaveData"): apocalypse state and event tags
[Serializable]
public class EventControllerSaveData : ISaveData
{
    public bool apocalypseArrived;
    public bool apocalypseFinished;
    public bool apocalypseCalledManually;
    public int apocalypseDayStart;

    public List<ExclusiveTagPair> exclusiveTagsList = new List<ExclusiveTagPair>();
    public List<ExclusiveTagPair> hiddenExclTagsList = new List<ExclusiveTagPair>();
    public List<string> pastTags = new List<string>();
}
