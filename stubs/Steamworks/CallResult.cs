// Stand-in for Steamworks.NET: CallResult<T> waits for the answer to one API call. With no Steam client running no
// answer ever arrives, so the handle and the delegate are kept but the delegate is never called.
namespace Steamworks
{
    public sealed class CallResult<T> where T : struct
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
        }
    }
}
