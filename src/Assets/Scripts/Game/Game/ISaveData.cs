// The serializable state of one ISaveable, written through ISaveSystem.SetSerialized.
public interface ISaveData
{
}
