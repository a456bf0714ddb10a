// Stand-in for Steamworks (Steamworks.NET, the Steam client API): SteamAPI and CallResult<T>.
// An API call queues its work; SteamAPI.RunCallbacks() (called each frame by the game's Steam manager)
// runs it and hands the result to the CallResult set on that call.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly object gate = new object();
        static readonly List<KeyValuePair<ulong, Func<object>>> queued = new List<KeyValuePair<ulong, Func<object>>>();
        static readonly Dictionary<ulong, object> results = new Dictionary<ulong, object>();
        static readonly List<KeyValuePair<ulong, Action<object>>> waiting = new List<KeyValuePair<ulong, Action<object>>>();
        static ulong lastCall;
        static bool inited;

        public static bool Init()
        {
            inited = true;
            return true;
        }

        public static void Shutdown()
        {
            lock (gate)
            {
                queued.Clear();
                results.Clear();
                waiting.Clear();
            }
            inited = false;
        }

        public static void RunCallbacks()
        {
            KeyValuePair<ulong, Func<object>>[] run;
            lock (gate)
            {
                run = queued.ToArray();
                queued.Clear();
            }
            foreach (var call in run)
            {
                object result;
                try
                {
                    result = call.Value();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[Steam] call {call.Key} failed: {e}");
                    result = null;
                }
                lock (gate) results[call.Key] = result;
            }

            var ready = new List<Action>();
            lock (gate)
            {
                for (int i = 0; i < waiting.Count; i++)
                {
                    var w = waiting[i];
                    if (!results.Remove(w.Key, out var result)) continue;
                    ready.Add(() => w.Value(result));
                    waiting.RemoveAt(i--);
                }
            }
            ready.ForEach(x => x());
        }

        internal static void Check()
        {
            if (!inited) throw new InvalidOperationException("Steamworks is not initialized.");
        }

        internal static SteamAPICall_t Queue(Func<object> work)
        {
            Check();
            lock (gate)
            {
                var call = ++lastCall;
                queued.Add(new KeyValuePair<ulong, Func<object>>(call, work));
                return new SteamAPICall_t(call);
            }
        }

        internal static void Wait(SteamAPICall_t call, Action<object> onDone)
        {
            lock (gate) waiting.Add(new KeyValuePair<ulong, Action<object>>(call.m_SteamAPICall, onDone));
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        readonly APIDispatchDelegate func;

        CallResult(APIDispatchDelegate func) { this.func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T>(func);

        // A call whose work failed arrives as an IO failure with a default result.
        public void Set(SteamAPICall_t hAPICall) => SteamAPI.Wait(hAPICall, r => func(r is T t ? t : default, !(r is T)));
    }
}
