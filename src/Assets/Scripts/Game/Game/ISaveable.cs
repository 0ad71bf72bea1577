// Something whose state is kept in an ISaveData between sessions.
public interface ISaveable
{
    ISaveData SaveData { get; }
}
