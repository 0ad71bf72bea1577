// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest. There is no network here; src/ only
// escapes text for an address.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>Escapes the characters that have a meaning in an address ("Fish & Chips" gives "Fish%20%26%20Chips").</summary>
        public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s); }

        public void Dispose() { }
    }
}
