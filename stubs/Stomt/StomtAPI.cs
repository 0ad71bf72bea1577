// Stand-in for the Stomt feedback service (Stomt): the API component keeps the labels and custom data a stomt would be
// sent with; the service can't be reached from here and nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Stomt
{
    public class StomtAPI : MonoBehaviour
    {
        public string[] Labels;
        public readonly Dictionary<string, string> CustomKeyValuePairs = new Dictionary<string, string>();

        public void AddCustomKeyValuePair(string key, string value) { CustomKeyValuePairs[key] = value; }
    }
}
