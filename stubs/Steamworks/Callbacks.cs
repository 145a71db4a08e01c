// Stand-in for Steamworks.NET callbacks: Callback<T> handlers receive what the stand-in posts,
// delivered when SteamAPI.RunCallbacks runs (SteamManager.Update calls it each frame).
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> registered = new List<Callback<T>>();
        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        public void Unregister() { registered.Remove(this); }

        internal static void Dispatch(T param)
        {
            foreach (var callback in registered.ToArray()) callback.func(param);
        }
    }

    /// <summary>Waits for the result of one API call; the stand-in's calls that return a handle never complete.</summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate func;
        private SteamAPICall_t call = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func) { this.func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) { call = hAPICall; }
    }
}
