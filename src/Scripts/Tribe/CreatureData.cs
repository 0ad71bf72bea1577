using System;

// What a loaded creature brings to its spawning (CreaturesHandler.SpawnLoadedCreature).
[Serializable]
public class CreatureData
{
    public bool isMale;
    public bool OffVillage;
}
