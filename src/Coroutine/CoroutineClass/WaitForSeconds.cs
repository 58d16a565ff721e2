/*
 * A timed wait that starts counting when constructed and reports ready once the given seconds have
 * passed; zero or negative seconds are ready at once.
 */
using System.Diagnostics;

namespace Lib.Coroutine
{
    public class WaitForSeconds : IYieldInstruction
    {
        private Stopwatch stopwatch;
        private double seconds;

        public WaitForSeconds(double seconds)
        {
            this.seconds = seconds;
            this.stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        public bool CanContinue()
        {
            return stopwatch.Elapsed.TotalSeconds >= seconds;
        }
    }
}
