// Stand-in for Steamworks.NET: SteamAPI, a running Steam client with one logged-on user, whose persona name is
// $TRIBECODE_STEAM_USER ("Player" when unset; set empty, no user is logged on). The game runs the client's callbacks
// each frame (RunCallbacks): the API calls made before are answered then, each to the CallResult set for it.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static readonly string PersonaName = Environment.GetEnvironmentVariable("TRIBECODE_STEAM_USER") ?? "Player";
        internal static readonly CSteamID User = PersonaName == "" ? CSteamID.Nil : new CSteamID(76561197960265729);

        internal static readonly List<ICallResult> waiting = new List<ICallResult>();
        static Dictionary<ulong, object> answers = new Dictionary<ulong, object>();
        static ulong lastCall;

        /// <summary>An API call: its answer is ready for the next RunCallbacks.</summary>
        internal static SteamAPICall_t Call(object answer)
        {
            answers[++lastCall] = answer;
            return new SteamAPICall_t(lastCall);
        }

        public static void RunCallbacks()
        {
            var due = answers;
            answers = new Dictionary<ulong, object>();
            foreach (ICallResult result in waiting.ToArray()) result.Answer(due);
        }
    }
}
