global using GarneMexUtil = GameCore.AgsSteamUtil;
using System;
using System.Threading.Tasks;
using Steamworks;

namespace GameCore
{
    public static class AgsSteamUtil
    {
        /// <summary>
        /// Waits for a Steam call result (it comes when AgsSteamManager runs the Steam callbacks);
        /// onWaiting is called each frame meanwhile.
        /// </summary>
        public static async Task<T> CreateCallResultAndWait<T>(SteamAPICall_t call, Func<bool> onWaiting = null)
        {
            var tcs = new TaskCompletionSource<T>();
            var callResult = CallResult<T>.Create((result, ioFailure) => tcs.TrySetResult(result));
            callResult.Set(call);

            while (onWaiting != null && !tcs.Task.IsCompleted)
            {
                onWaiting();
                await Task.Yield();
            }

            return await tcs.Task;
        }
    }
}
