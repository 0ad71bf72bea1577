// Stand-in for Steamworks.NET: CallResult<T> waits for the answer to one API call. The answer comes on the next
// SteamAPI.RunCallbacks, to the delegate; a new Set gives up the call set before, as Steamworks.NET's does.
using System.Collections.Generic;

namespace Steamworks
{
    interface ICallResult { void Answer(Dictionary<ulong, object> due); }

    public sealed class CallResult<T> : ICallResult where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        APIDispatchDelegate func;
        SteamAPICall_t handle = SteamAPICall_t.Invalid;

        CallResult(APIDispatchDelegate func) { this.func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            handle = hAPICall;
            if (!SteamAPI.waiting.Contains(this)) SteamAPI.waiting.Add(this);
        }

        void ICallResult.Answer(Dictionary<ulong, object> due)
        {
            if (!due.TryGetValue(handle.m_SteamAPICall, out object answer)) return;
            handle = SteamAPICall_t.Invalid;
            SteamAPI.waiting.Remove(this);
            func?.Invoke((T)answer, false);
        }
    }
}
