using System.Collections;
using UnityEngine;

/// <summary>
/// The experimental build's balance: before a game starts, its buildings take the values of the experimental balance
/// version, read at runtime from BalanceData/v{experimental version}/ (the other builds keep their built-in balance).
/// </summary>
public class ExperimentalHandler : MonoBehaviour
{
    public static IEnumerator ReadRuntimeBalance()
    {
        if (!VersionChecker.EXPERIMENTAL)
        {
            yield break;
        }
        yield return CSVAssetInterpreter.SetupDictsCO();
        CSVAssetInterpreter.ReadBuildings(true, "v" + VersionChecker.UNIQUE_VERSION_EXPERIMENTAL, true);
    }
}
