using UnityEngine;

/// <summary>
/// Development tool for save files: while testing, every load also writes the decrypted save beside it
/// (_decrypted_load and _decrypted_manual), and the game can load the hand-edited _decrypted_manual instead
/// </summary>
public class FileTester : MonoBehaviour
{
    public static FileTester I { get; private set; }

    public bool IsTestingSavegame;
    public bool LoadFromDecryptedManual;

    void Awake()
    {
        I = this;
    }

    void OnDestroy()
    {
        if (I == this) I = null;
    }
}
