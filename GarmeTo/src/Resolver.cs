using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GarmeTo
{
    public static class Resolver
    {
        public static void Resolve(Func<Task<bool>> action, float interval, string taskName)
        {
            // The task is not awaited; failures and completion are never seen by the caller.
            ResolveBG(action, interval, taskName);
        }

        public static Task ResolveBG(Func<Task<bool>> action, float interval, string taskName = "")
        {
            // dispatch to new thread
            return Task.Run(() =>
            {
                // The retry loop runs on a pool thread; waitForInternet is always false on this
                // path.
                return ResolveAsync(action, interval, taskName);
            });
        }

        #region Resolver Async
        public static void Resolve(Task<bool> action, float interval, string taskName)
        {
            // A task runs once and cannot be retried, so the loop ends as soon as it has finished,
            // whatever its result.
            ResolveBG(action, interval, taskName);
        }

        public static Task ResolveBG(Task<bool> action, float interval, string taskName = "")
        {
            // dispatch to new thread
            return Task.Run(() =>
            {
                return ResolveAsync(() => action.ContinueWith(_ => true), interval, taskName);
            });
        }

        /// <summary>
        /// Retries until the action returns true; there is no attempt limit or cancellation, so a
        /// never-succeeding action loops forever.
        /// </summary>
        public static async Task ResolveAsync(Func<Task<bool>> action, float intervalSeconds, string taskName, bool waitForInternet = false)
        {
            bool succeed = false;
            while (!succeed)
            {
                // Reset each pass so a thrown exception is never read as success.
                succeed = false;
                Debugg.WriteLine("Resolving " + taskName);
                try
                {
                    if (waitForInternet)
                    {
                        // Recursive call that blocks until some interface passes the filters,
                        // checking every 5 seconds.
                        await ResolveAsync(() => Task.FromResult(Internet.IsNetworkAvailable()), 5f, "Internet", false);
                    }

                    // WaitAsync stops waiting after 30 seconds but does not cancel the action,
                    // which may keep running.
                    succeed = await action().WaitAsync(TimeSpan.FromSeconds(30));
                    if(succeed) break;
                }
                catch(TimeoutException)
                {
                    
                }
                catch (Exception)
                {
                    
                }
                // Also waited after an exception or timeout, so no failure retries at once.
                // Example: 2.5f gives 2500 ms.
                await Task.Delay((int)(intervalSeconds * 1000));
            }
        }
        #endregion
    }
}
