/*
 * Keeps one save file's values in memory in five typed key/value maps and moves them to and from
 * disk as one JSON array. Callers first run Initialise, then read and write values with the typed
 * getters and setters, and persist them with Save or SaveCO and restore them with Load or LoadCO.
 * Saving writes the maps in a fixed order (int, bool, string, float, object-string), serializes
 * them with MiniJSON, optionally passes the text through EncryptorDecryptor, and stores the result
 * as one BinaryFormatter string. Loading reverses those steps and refills each map. The coroutine
 * variants do the read, parse, encryption and serialization work on worker tasks and poll them
 * once per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using UnityEngine;
using MiniJSON;
using Newtonsoft.Json;

public class JSONSaveSystem : ISaveSystem
{
    /// <summary>
    /// Newtonsoft settings and serializer shared by all instances; the JSON that is saved and
    /// loaded here goes through MiniJSON's Json class instead.
    /// </summary>
    private static JsonSerializerSettings defaultSettings = new JsonSerializerSettings()
    {
        Formatting = Newtonsoft.Json.Formatting.None
    };

    private static JsonSerializer serializer = JsonSerializer.Create(defaultSettings);

    private string saveKey;
    private int slot;
    private bool useEncryption;
    private bool useCloud;

    /// <summary>
    /// The five maps are created in Initialise and stay null until then, so any Get, Set or Load
    /// before Initialise fails. One key can sit in several maps at once.
    /// </summary>
    Dictionary<string, int> intValues;
    Dictionary<string, bool> boolValues;
    Dictionary<string, string> stringValues;
    Dictionary<string, float> floatValues;
    /// <summary>
    /// Holds JSON text written by SetSerialized, kept apart from the plain strings in stringValues.
    /// </summary>
    Dictionary<string, string> stringObjectValues;


    bool skipCloud = false;


    /// <summary>
    /// Encryption happens only when both the global config flag and this instance's flag are set.
    /// </summary>
    private bool USE_ENCRYPTION => GConfig.I.useEncryption && useEncryption;
    private bool USE_CLOUD_SAVES => GConfig.I.useCloudSaves && useCloud;

    /// <summary>
    /// Resets all five maps to empty, so values from an earlier slot or key are dropped until the
    /// next load.
    /// </summary>
    public void Initialise(string saveKey, int slot, bool useEncryption, bool useCloud)
    {
        this.saveKey = saveKey;
        this.slot = slot;
        this.useEncryption = useEncryption;
        this.useCloud = useCloud;

        intValues = new Dictionary<string, int>();
        boolValues = new Dictionary<string, bool>();
        stringValues = new Dictionary<string, string>();
        floatValues = new Dictionary<string, float>();
        stringObjectValues = new Dictionary<string, string>();
    }

    /// <summary>
    /// Changes only the file target. Values in memory are kept, so the next Save writes them under
    /// the new key.
    /// </summary>
    public void ForceSaveKey(string saveKey)
    {
        this.saveKey = saveKey;
    }


    public void ForceSlotAndLoad(int slot)
    {
        this.slot = slot;
        // the new slot holds what its file holds, none of the previous slot's values (a missing or unreadable file: none)
        intValues.Clear();
        boolValues.Clear();
        stringValues.Clear();
        floatValues.Clear();
        stringObjectValues.Clear();
        // Since we forced the slot, let's perform one last load. This avoids save non existing.
        try
        {
            Load();
        }
        catch(System.Exception e)
        {
            Debug.Log("While force slot and loading, found exception " + e.Message);
        }
    }

    /// <summary>
    /// Moves to another file without clearing or loading, so the next Save copies the current
    /// values into the new slot's file.
    /// </summary>
    public void ForceSlotNoLoad(int slot)
    {
        this.slot = slot;
    }

    public int SaveSlot => slot;

    /// <summary>
    /// Joins the key and the slot with no separator: key "game" with slot 2 gives "game2", saved as
    /// "game2.age".
    /// </summary>
    public string ActualSaveKey => string.Format("{0}{1}", saveKey, slot);


    public void SetInt(string k, int v)
    {
        intValues[k] = v;
    }

    /// <summary>
    /// Returns the default when the key is missing from the int map, even if the same key exists in
    /// another map.
    /// </summary>
    public int GetInt(string k, int default_v = 0)
    {
        int v;
        if(intValues.TryGetValue(k, out v))
            return v;
        else
            return default_v;
    }

    /// <summary>
    /// Removes the key from every map, because a single key can have been stored under more than
    /// one type.
    /// </summary>
    public void DeleteKey(string k)
    {
        if(intValues.ContainsKey(k))
            intValues.Remove(k);

        if(floatValues.ContainsKey(k))
            floatValues.Remove(k);

        if(boolValues.ContainsKey(k))
            boolValues.Remove(k);

        if(stringValues.ContainsKey(k))
            stringValues.Remove(k);

        if(stringObjectValues.ContainsKey(k))
            stringObjectValues.Remove(k);
    }
    
    public void SetFloat(string k, float v)
    {
        floatValues[k] = v;
    }
    
    public float GetFloat(string k, float default_v = 0f)
    {
        float v;
        if(floatValues.TryGetValue(k, out v))
            return v;
        else
            return default_v;
    }

    public void SetBool(string k, bool v)
    {
        boolValues[k] = v;
    }
    
    public bool GetBool(string k, bool default_v = false)
    {
        bool v;
        if(boolValues.TryGetValue(k, out v))
            return v;
        else
            return default_v;
    }

    public void SetString(string k, string v)
    {
        stringValues[k] = v;
    }
    
    public string GetString(string k, string default_v = "")
    {
        string v;
        if(stringValues.TryGetValue(k, out v))
            return v;
        else
            return default_v;
    }
    
    public void SetStringObject(string k, string v)
    {
        stringObjectValues[k] = v;
    }
    
    public string GetStringObject(string k, string default_v = "")
    {
        string v;
        if(stringObjectValues.TryGetValue(k, out v))
            return v;
        else
            return default_v;
    }

    public bool HasKey(string k)
    {
        return boolValues.ContainsKey(k) || intValues.ContainsKey(k) || stringValues.ContainsKey(k) || floatValues.ContainsKey(k) || stringObjectValues.ContainsKey(k);
    }


    public string OldSavePath => ToPath(SaveFileName);
    public string SavePath => ToPath(SaveFileName);
    public string ZipSavePath => ToPath(ZipSaveFileName);

    /// <summary>
    /// With the default oldmode the file sits directly in persistentDataPath; otherwise it goes in
    /// a fixed subfolder beneath it.
    /// </summary>
    public string ToPath(string n, bool oldmode = true)
    {
        if(oldmode)
            return Application.persistentDataPath + "/" + n;
        else
            return Application.persistentDataPath + "/Steam/" + n;
    }

    private string SaveFileName => ActualSaveKey + ".age";
    private string ZipSaveFileName => ActualSaveKey + ".zge";

    #region GAMESHUB

    /// <summary>
    /// Uses the same five-section layout as Save but returns the raw JSON, with no encryption and
    /// no bracket trimming.
    /// </summary>
    public string ContentsToJSON()
    {
        List<object> saveList = new List<object>();
        saveList.Add(intValues);
        saveList.Add(boolValues);
        saveList.Add(stringValues);
        saveList.Add(floatValues);
        saveList.Add(stringObjectValues);
        return Serialize(saveList);
    }

    #endregion

    public bool ExistsFile()
    {
       return File.Exists(SavePath);
    }

    /// <summary>
    /// Re-reads and decrypts the local file with skipCloud raised, then lowers the flag and writes
    /// the file back through SaveCO. If LoadCO throws, the upload step never runs.
    /// </summary>
    public IEnumerator ForceUploadToCloud()
    {
        skipCloud = true;
        Game.I.loadingMessage.ShowLoading("Reloading from local " + SaveFileName);
        yield return LoadCO(); // Take and decrypt local version

        skipCloud = false;
        Game.I.loadingMessage.ShowLoading("Force uploading to Cloud " + SaveFileName);
        yield return SaveCO();
    }

    /// <summary>
    /// These exceptions are raised when the coroutine first runs, not when it is created, so the
    /// caller sees them on its first step. Later failures in the worker tasks are only logged: the
    /// coroutine ends early and leaves the maps as they were, where Load would throw instead.
    /// </summary>
    public IEnumerator LoadCO()
    {
        string decryptedJson = "";

        if(DConfig.I.fakeCloudError)
        {
            throw new Exception("FAKE CLOUD ERROR");
        }
        else if(!ExistsFile())
        {
            if(DConfig.I.savedStateVerbose)
                Debug.Log($"[Save] No load state existing for key {ActualSaveKey}! Reset and save.");
            throw new FileNotFoundException();
        }

        var asyncReadFileTask = Task.Factory.StartNew(() =>
        {
            return AsyncReadFile(SavePath);
        });

        // Polls once per frame so the file read does not block the main thread.
        while (!asyncReadFileTask.IsCompleted) 
            yield return null;

        if (!asyncReadFileTask.IsCompletedSuccessfully)
        {
            Debug.LogError($"Task failed or canceled: {asyncReadFileTask.Exception.InnerExceptions[0]}");
            yield break;
        }

        string encryptedJson = asyncReadFileTask.Result;



        decryptedJson = encryptedJson;
        
        if (USE_ENCRYPTION)
        {
            var encryptDecryptResult = new Pointer<string>();
            yield return EncryptDecryptAsync(encryptDecryptResult, encryptedJson);
            decryptedJson = encryptDecryptResult.reference;
        }
        decryptedJson = decryptedJson.Trim();

        // In save-testing mode this replaces the file contents with a plain-text file read in text
        // mode. The file is parsed as it is and never decrypted.
        if(FileTester.I != null && FileTester.I.IsTestingSavegame && FileTester.I.LoadFromDecryptedManual)
        {
            decryptedJson = ReadFile(ToPath(ActualSaveKey + "_decrypted_manual"), false);
        }

        // Trims any bytes around the outer JSON array before parsing, and only after decryption,
        // so that padding left by decryption does not break the parser.
        decryptedJson = Sanitize(decryptedJson);

        if(decryptedJson.IsNullOrEmpty())
        {
            Debug.LogWarning("Empty decrypted json. No data to be loaded.");
            yield break;
        }

        var deserializeTask = Task.Factory.StartNew(() =>
        {
            return AsyncDeserialize(decryptedJson);
        });

        while (!deserializeTask.IsCompleted) 
            yield return null;

        if (!deserializeTask.IsCompletedSuccessfully)
        {
            Debug.LogError($"Task failed or canceled: {deserializeTask.Exception.InnerExceptions[0]}");
            yield break;
        }

        // MiniJSON returns the top-level array as List<object> and each section as
        // Dictionary<string, object>.
        var saveObject = deserializeTask.Result;

        // Save load result with key '_decrypted_load' FOR DEBUGGING
        if(FileTester.I != null && FileTester.I.IsTestingSavegame)
        {
            WriteFile(ToPath(ActualSaveKey + "_decrypted_load"), decryptedJson, true);
            WriteFile(ToPath(ActualSaveKey + "_decrypted_manual"), decryptedJson, true);
        }

        if(saveObject == null) throw new System.Exception("Deserialized save list found NULL");

        try
        {
            Dictionary<string, object> dict;
            // save int Values
            dict = saveObject[0] as Dictionary<string, object>;
            // A section that is not an object is skipped and leaves that map unchanged. Only
            // sections that are present replace their map.
            if (dict != null)
            {
                intValues.Clear();
                foreach (var kvp in dict)
                {
                    // Integers come back as long, so they are unboxed as long and then narrowed to
                    // int.
                    intValues[kvp.Key] = (int) (long) kvp.Value;
                }
            }

            // save bool Values
            dict = saveObject[1] as Dictionary<string, object>;
            if (dict != null)
            {
                boolValues.Clear();
                foreach (var kvp in dict)
                {
                    boolValues[kvp.Key] = (bool) kvp.Value;
                }
            }

            // save string Values
            dict = saveObject[2] as Dictionary<string, object>;
            if (dict != null)
            {
                stringValues.Clear();
                foreach (var kvp in dict)
                {
                    stringValues[kvp.Key] = (string) kvp.Value;
                }
            }

            // save float Values
            dict = saveObject[3] as Dictionary<string, object>;
            if (dict != null)
            {
                floatValues.Clear();
                foreach (var kvp in dict)
                {
                    // A whole number in the float section comes back as long and a fractional one
                    // as double. For example 3 becomes 3f through the long branch, and 2.5 becomes
                    // 2.5f through the double branch.
                    if (kvp.Value is long)
                        floatValues[kvp.Key] = (long) kvp.Value;
                    else
                        floatValues[kvp.Key] = (float) (double) kvp.Value;
                }
            }

            // save string Values
            dict = saveObject[4] as Dictionary<string, object>;
            if (dict != null)
            {
                stringObjectValues.Clear();
                foreach (var kvp in dict)
                {
                    stringObjectValues[kvp.Key] = (string) kvp.Value;
                }
            }

        }
        catch (System.Exception e)
        {
            Debug.LogError("FORCING A CLEANUP - Exception while loading in JSONSaveSystem:\n" + e.Message);
            throw e;
        }
        
        if(DConfig.I.savedStateVerbose)
            Debug.Log($"[Save] Loaded state for key '{ActualSaveKey}'");
    }


    /// <summary>
    /// Returns its result through the Pointer holder, because an iterator cannot return a value.
    /// The same EncryptDecrypt call is used on both save and load.
    /// </summary>
    IEnumerator EncryptDecryptAsync(Pointer<string> encryptDecryptResult, string encryptedJson)
    {
        var encryptDecryptTask = Task.Factory.StartNew(() =>
        {
            return EncryptorDecryptor.EncryptDecrypt(encryptedJson);
        });

        while (!encryptDecryptTask.IsCompleted) 
            yield return null;

        if (!encryptDecryptTask.IsCompletedSuccessfully)
        {
            Debug.LogError($"Task failed or canceled: {encryptDecryptTask.Exception.InnerExceptions[0]}");
        }

        encryptDecryptResult.Set(encryptDecryptTask.Result);
    }

    /// <summary>
    /// Wraps any parse error in an exception that carries the original error's text. Under
    /// Task.Factory.StartNew this shows up as a faulted task, not as a throw on the main thread.
    /// </summary>
    List<object> AsyncDeserialize(string decryptedJson)
    {
        try
        {
        return Deserialize<List<object>>(decryptedJson);
        }
        catch (System.Exception e)
        {
            throw new System.Exception($"Could not parse saved JSON file: {e}");
        }
    }

    string AsyncSerialize(List<object> items)
    {
        try
        {
        return Serialize(items);
        }
        catch (System.Exception e)
        {
            throw new System.Exception($"Could not serialize JSON file: {e}");
        }
    }

    string AsyncReadFile(string savePath)
    {
        return ReadFile(savePath);
    }

	/// <summary>
	/// Does the same work as LoadCO, but on the calling thread. It also throws where LoadCO only
	/// logs: on a parse error, a null result or a bad section. LocalDataManager relies on these
	/// throws to reset the options and stats files.
	/// </summary>
	public void Load()
	{
        string decryptedJson = "";

        if(DConfig.I.fakeCloudError)
        {
            throw new Exception("FAKE CLOUD ERROR");
        }
        else if(!ExistsFile())
        {
            if(DConfig.I.savedStateVerbose)
                Debug.Log($"[Save] No load state existing for key {ActualSaveKey}! Reset and save.");
            // Callers such as LocalDataManager catch this exception to create a fresh file with
            // ResetAndSave.
            throw new FileNotFoundException();
        }

        string encryptedJson = ReadFile(SavePath);

        decryptedJson = encryptedJson;
        
        // The file is decrypted in one synchronous step, so large saves block the caller until it
        // finishes.
        if (USE_ENCRYPTION) decryptedJson = EncryptorDecryptor.EncryptDecrypt(encryptedJson);
        decryptedJson = decryptedJson.Trim();



        if(FileTester.I != null && FileTester.I.IsTestingSavegame && FileTester.I.LoadFromDecryptedManual)
        {
            decryptedJson = ReadFile(ToPath(ActualSaveKey + "_decrypted_manual"), false);
        }

        decryptedJson = Sanitize(decryptedJson);

        // A file that ends up empty after trimming and sanitizing leaves every map unchanged and
        // raises no error.
        if(decryptedJson.IsNullOrEmpty())
        {
            Debug.LogWarning("Empty decrypted json. No data to be loaded.");
            return;
        }

        List<object> saveObject;



        try
        {
        saveObject = Deserialize<List<object>>(decryptedJson);
        }
        catch (System.Exception e)
        {
            throw new System.Exception($"Could not parse saved JSON file: {e}");
        }



        // Save load result with key '_decrypted_load' FOR DEBUGGING
        if(FileTester.I != null && FileTester.I.IsTestingSavegame)
        {
            WriteFile(ToPath(ActualSaveKey + "_decrypted_load"), decryptedJson, true);
            WriteFile(ToPath(ActualSaveKey + "_decrypted_manual"), decryptedJson, true);
        }

        if(saveObject == null) throw new System.Exception("Deserialized save list found NULL for " + SaveFileName);

        try
        {
		Dictionary<string, object> dict;
		// save int Values
		dict = saveObject[0] as Dictionary<string, object>;
		if (dict != null)
		{
			intValues.Clear();
		    foreach (var kvp in dict)
		    {
                intValues[kvp.Key] = (int) (long) kvp.Value;
            }
		}

		// save bool Values
		dict = saveObject[1] as Dictionary<string, object>;
		if (dict != null)
		{
			boolValues.Clear();
		    foreach (var kvp in dict)
		    {
                boolValues[kvp.Key] = (bool) kvp.Value;
            }
		}

		// save string Values
		dict = saveObject[2] as Dictionary<string, object>;
		if (dict != null)
		{
			stringValues.Clear();
		    foreach (var kvp in dict)
		    {
                stringValues[kvp.Key] = (string) kvp.Value;
            }
		}

		// save float Values
		dict = saveObject[3] as Dictionary<string, object>;
		if (dict != null)
		{
			floatValues.Clear();
		    foreach (var kvp in dict)
		    {
                if(kvp.Value is long)
                    floatValues[kvp.Key] = (long) kvp.Value;
                else
                    floatValues[kvp.Key] = (float) (double) kvp.Value;
            }
		}

		// save string Values
		dict = saveObject[4] as Dictionary<string, object>;
		if (dict != null)
		{
			stringObjectValues.Clear();
		    foreach (var kvp in dict)
		    {
                stringObjectValues[kvp.Key] = (string) kvp.Value;
            }
		}

        }
        catch(Exception e)
        {
            Debug.LogError("FORCING A CLEANUP - Exception while loading in JSONSaveSystem:\n" + e.Message);
            throw e;
        }
        
        if(DConfig.I.savedStateVerbose)
            Debug.Log($"[Save] Loaded state for key '{ActualSaveKey}'");
	}

    /// <summary>
    /// Returns null when the parsed JSON is not of type T. For example, a top-level object instead
    /// of an array gives a null list.
    /// </summary>
    private T Deserialize<T>(string decryptedJson) where T : class
    {
        return Json.Deserialize(decryptedJson) as T;
    }

    /// <summary>
    /// Keeps the text from the first '[' to the last ']', ends included. In "xx[1,2]yy" the '[' is
    /// at index 2 and the ']' at index 6, so 5 characters are taken and the result is "[1,2]". Text
    /// with either bracket missing is returned as it is.
    /// </summary>
    private string Sanitize(string decryptedJson)
    {
        int firstIndex = decryptedJson.IndexOf('[');
        int lastIndex = decryptedJson.LastIndexOf(']');
        if (firstIndex == -1 || lastIndex == -1)
        {
            return decryptedJson;
        }
        return decryptedJson.Substring(firstIndex, (lastIndex - firstIndex) + 1);
    }

    /// <summary>
    /// Logs the first 50 characters of the decoded file, or fewer if the file is shorter, and then
    /// the whole text. The in-memory maps are not touched.
    /// </summary>
    public void TestReadJSON()
    {
        string encryptedJson = ReadFile(SavePath);
        string decryptedJson = encryptedJson;
        if(USE_ENCRYPTION) decryptedJson = EncryptorDecryptor.EncryptDecrypt(encryptedJson);


        Debug.Log("LOCAL - Data loaded: \n" + decryptedJson.Substring(0, Math.Min(50, decryptedJson.Length)));
        Debug.Log(decryptedJson);
    }

    /// <summary>
    /// Binary mode expects the file to hold exactly one string written by WriteFile. Text mode
    /// reads the whole file as text. On any error it logs, sends an error report and then rethrows.
    /// </summary>
    public static string ReadFile(string path, bool binary = true)
    {
        try
        {
            if(!binary)
            {
                return File.ReadAllText(path);
            }
            else
            {
                // Read in from the file path asking for binary read permission
                using (Stream input = File.OpenRead(path))
                {
                    // Create a BinaryFormatter limited to strings and deserialize from the path.
                    return (string)(new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SaveStringBinder() }.Deserialize(input));
                }
            }
        }
        catch (System.Exception exception)
        {
            Debug.LogError("Exception: " + exception.Message);
            Game.I.bugReportHandler.SendErrorReport("Error while loading at " + path, true);
            throw;
        }
    }

    /// <summary>
    /// Write errors are logged, and also reported when sendErrorReport is true, but never rethrown,
    /// so callers cannot tell that a save failed. Append mode adds plain text to the file;
    /// otherwise the file is replaced by one binary-formatted string.
    /// </summary>
    public static void WriteFile(string path, string contents, bool sendErrorReport = true, bool appendToTextFile = false)
    {
        FileStream fileStream = null;
        try
        {
            if(appendToTextFile)
            {
                File.AppendAllText(path, contents);
            }
            else
            {
                using(fileStream = File.Open (path, FileMode.Create, FileAccess.Write))
                {
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(fileStream, contents);
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogError("Exception while writing at path " + path + ": " + e.Message);
            if(sendErrorReport)
            {
                Game.I.bugReportHandler.SendErrorReport("Error while saving at " + path, true);
            }
        }
        finally
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }

    
    /// <summary>
    /// Works like Save, but serialization and encryption run on worker tasks. If serialization
    /// fails, the step is logged and the coroutine ends without writing the file.
    /// </summary>
    public IEnumerator SaveCO()
    {
        List<object> saveList = new List<object>();
        // Passes copies of the maps to the worker task, so Set calls made on the main thread while
        // it runs cannot change a collection that is being serialized.
        saveList.Add(new Dictionary<string, int>(intValues));
        saveList.Add(new Dictionary<string, bool>(boolValues));
        saveList.Add(new Dictionary<string, string>(stringValues));
        saveList.Add(new Dictionary<string, float>(floatValues));
        saveList.Add(new Dictionary<string, string>(stringObjectValues));


        // The log shows the file name and then the entry count of each map, in section order.
        Debug.LogError(string.Format("SAVING JSON  {0} - {1} {2} {3} {4} {5}",SaveFileName, 
            intValues.Count(),
            boolValues.Count(),
            stringValues.Count(),
            floatValues.Count(),
            stringObjectValues.Count()));

        var serializeTask = Task.Factory.StartNew(() =>
        {
            return AsyncSerialize(saveList);
        });

        while (!serializeTask.IsCompleted) 
            yield return null;

        if (!serializeTask.IsCompletedSuccessfully)
        {
            Debug.LogError($"Task failed or canceled: {serializeTask.Exception.InnerExceptions[0]}");
            yield break;
        }

        string json = serializeTask.Result;
        json = json.Trim();

        string encryptedJson = json;
        
        // Only unencrypted output is trimmed to its brackets. Encrypted text is written exactly as
        // EncryptDecrypt returns it.
        if (USE_ENCRYPTION)
        {
            var res = new Pointer<string>();
            yield return EncryptDecryptAsync(res, json);
            encryptedJson = res.reference;
        }
        else
            encryptedJson = Sanitize(encryptedJson);

        if(DConfig.I.savedStateVerbose)
            Debug.Log($"[Save] Saving state for key '{ActualSaveKey}'");

        /// Saving with binary, since its, encrypted..
        WriteFile(SavePath, encryptedJson);
    }

    /// <summary>
    /// Serializes the live maps on the calling thread. The section order here must match the
    /// indexes read back in Load and LoadCO.
    /// </summary>
    public void Save()
    {
        List<object> saveList = new List<object>();
        saveList.Add(intValues);
        saveList.Add(boolValues);
        saveList.Add(stringValues);
        saveList.Add(floatValues);
        saveList.Add(stringObjectValues);


        Debug.LogError(string.Format("SAVING JSON  {0} - {1} {2} {3} {4} {5}",SaveFileName, 
            intValues.Count(),
            boolValues.Count(),
            stringValues.Count(),
            floatValues.Count(),
            stringObjectValues.Count()));

        string json = Serialize(saveList);
        json = json.Trim();

        string encryptedJson = json;
        
        if (USE_ENCRYPTION)
        {
            encryptedJson = EncryptorDecryptor.EncryptDecrypt(json);
        }
        else
            encryptedJson = Sanitize(encryptedJson);

        if(DConfig.I.savedStateVerbose)
            Debug.Log($"[Save] Saving state for key '{ActualSaveKey}'");

        /// Saving with binary, since its, encrypted..
        WriteFile(SavePath, encryptedJson);
	}

	// Plain serialization via MiniJSON
	string Serialize<T>(T saveList)
	{
        return Json.Serialize(saveList);
	}

    #region Debugging
    
    /// <summary>
    /// Copies the current save file to "&lt;newName&gt;.age" in persistentDataPath and overwrites
    /// any file already there. It throws if the save file does not exist.
    /// </summary>
    public void CopyTo(string newName)
    {
        var copy = ToPath(newName) + ".age";
        File.Copy(SavePath, copy, true);
        Debug.Log("Copied from " + SavePath + "\nto " + copy);
    }

    #endregion

    /// <summary>
    /// Clears every map and writes the empty state at once, so the file then holds five empty
    /// sections.
    /// </summary>
    public void ResetAndSave()
    {
        Debug.LogWarning("RESETTING SAVE FILE " + SavePath);
        intValues.Clear();
        boolValues.Clear();
        stringValues.Clear();
        floatValues.Clear();
        stringObjectValues.Clear();

        Save();
    }

    /// <summary>
    /// Removes only the file on disk. The in-memory values stay, and a later Save writes them back.
    /// </summary>
    public void Delete()
    {
        if(File.Exists(SavePath))
            File.Delete(SavePath);
    }

    /// <summary>
    /// Picks the map by exact runtime type. Any other type, such as double or long, goes through
    /// JsonUtility and is stored in stringValues, not stringObjectValues.
    /// </summary>
    public void Set(string k, object v)
    {
        if(v is int)
        {
            SetInt(k, (int)v);
            return;
        }
        if(v is bool)
        {
            SetBool(k, (bool)v);
            return;
        }
        if(v is string)
        {
            SetString(k, (string)v);
            return;
        }
        if(v is float)
        {
            SetFloat(k, (float)v);
            return;
        }

        var json = JsonUtility.ToJson(v);
        SetString(k, json);
    }

    /// <summary>
    /// Checks the maps in the order int, bool, string, float. stringObjectValues is never searched,
    /// and a missing key logs an error and returns a boxed int 0.
    /// </summary>
    public object Get(string k)
    {
        if(intValues.ContainsKey(k))
        {
            return GetInt(k);
        }

        if(boolValues.ContainsKey(k))
        {
            return GetBool(k);
        }

        if(stringValues.ContainsKey(k))
        {
            return GetString(k);
        }

        if(floatValues.ContainsKey(k))
        {
            return GetFloat(k);
        }

        Debug.LogError("Could not get type of " + k + ". Fallback to a default INT");
        return 0;
    }

    public void SetSerialized<T>(string k, T v)
    {
        var json = JsonUtility.ToJson(v);
        SetStringObject(k, json);
    }

    /// <summary>
    /// A missing key passes an empty string to JsonUtility. When the parse gives null, the method
    /// returns default(T).
    /// </summary>
    public T GetSerialized<T>(string k)
    {
        var obj = JsonUtility.FromJson<T>(GetStringObject(k));
        return obj == null ? default(T) : obj;
    }

    /// <summary>
    /// Returns a fresh T instead of null, so callers always get an object to work with.
    /// </summary>
    public T GetSerializedOrNew<T>(string k) where T : new()
    {
        var obj = JsonUtility.FromJson<T>(GetStringObject(k));
        return obj == null ? new T() : obj;
    }

    /// <summary>
    /// Restricts BinaryFormatter to the string type when save files are read.
    /// </summary>
    sealed class SaveStringBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string).FullName)
                return typeof(string);
            throw new System.Runtime.Serialization.SerializationException("Unexpected type in save file: " + typeName);
        }
    }
}
