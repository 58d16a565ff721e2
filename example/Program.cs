/*
 * Runs the coroutine scheduler on its own thread. It starts one coroutine from an enumerator and
 * one by method name with arguments, then polls until none remain before stopping.
 */
using System;
using System.Collections;
using System.Threading;
using Lib.Coroutine;

namespace Example
{
    public class Program
    {
        public static void Main()
        {
            Scheduler scheduler = Scheduler.ActiveScheduler;
            // Start comes first, so the scheduler's thread ticks the coroutines and Main only has
            // to wait.
            scheduler.Start();

            scheduler.StartCoroutine(Steps());
            //by method name, the overload is picked by its arguments
            scheduler.StartCoroutine(new Program(), null, "Count", "count", 3);

            while (scheduler.HasCoroutine)
            {
                Thread.Sleep(50);
            }
            scheduler.Stop();
        }

        private static IEnumerator Steps()
        {
            Console.WriteLine("steps: begin");
            yield return null;
            Console.WriteLine("steps: next tick");
            // A bare number waits that many seconds, like WaitForSeconds.
            yield return 0.5;
            Console.WriteLine("steps: after 0.5 seconds");
            yield return new WaitForSeconds(0.5);
            Console.WriteLine("steps: after WaitForSeconds(0.5)");
        }

        private IEnumerator Count(String tag, Int32 n)
        {
            for (Int32 i = 1; i <= n; i++)
            {
                Console.WriteLine(tag + ": " + i + " of " + n);
                // The wait also follows the last count, so the coroutine ends one wait later.
                yield return 0.2;
            }
        }
    }
}
