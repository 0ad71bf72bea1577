/*
 * Keyed setters and getters work alongside Load and Save, which read and write the file and each
 * have a blocking and a coroutine form. Initialise sets the key, slot, encryption and cloud use.
 * The Force methods change the key or slot afterwards. Getters fall back to a default for a
 * missing key.
 */
using System.Collections;

// A keyed store of ints, bools, strings and serialized objects, written to and read from one save file (JSONSaveSystem).
public interface ISaveSystem
{
    void Initialise(string saveKey, int slot, bool useEncryption, bool useCloud);
    void ForceSaveKey(string saveKey);
    void ForceSlotAndLoad(int slot);
    void ForceSlotNoLoad(int slot);
    int SaveSlot { get; }
    string ActualSaveKey { get; }

    void SetInt(string k, int v);
    int GetInt(string k, int default_v = 0);
    void SetBool(string k, bool v);
    bool GetBool(string k, bool default_v = false);
    void SetString(string k, string v);
    string GetString(string k, string default_v = "");
    void Set(string k, object v);
    object Get(string k);
    void SetSerialized<T>(string k, T v);
    T GetSerialized<T>(string k);
    /// <summary>
    /// The new() constraint lets a missing key produce a fresh instance.
    /// </summary>
    T GetSerializedOrNew<T>(string k) where T : new();
    bool HasKey(string k);

    string ContentsToJSON();
    bool ExistsFile();
    void Load();
    IEnumerator LoadCO();
    void Save();
    IEnumerator SaveCO();
    IEnumerator ForceUploadToCloud();
    void ResetAndSave();
    void Delete();
    void CopyTo(string newName);
}
