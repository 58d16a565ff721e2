/*
 * Tests the Scheduler by checking the log each coroutine writes, mostly driving ticks by hand
 * through RunCoroutine. They expect that starting a coroutine runs its first step at once and that
 * each tick advances every live coroutine one step and drops those that end. They also check that
 * numbers, WaitForSeconds and custom IYieldInstruction objects hold a coroutine, and that a start
 * by method name resolves overloads by argument types. Finally, they check that the scheduler's
 * own thread, and starts racing a ticking thread, leave no coroutine behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Lib.Coroutine.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// The test opens this by hand, and the coroutine yielding it stays held on each tick until
        /// CanContinue returns true.
        /// </summary>
        private class Gate : IYieldInstruction
        {
            public Boolean Open;

            public Boolean CanContinue()
            {
                return Open;
            }
        }

        private class Counter
        {
            public List<String> Log = new List<String>();

            /// <summary>
            /// These overloads differ only in the first parameter type. A start by name with an int
            /// or a string picks one, and a double fits neither.
            /// </summary>
            private IEnumerator Count(Int32 n, String tag)
            {
                Log.Add("int " + n + tag);
                yield return null;
            }

            private IEnumerator Count(String name, String tag)
            {
                Log.Add("string " + name + tag);
                yield return null;
            }

            /// <summary>
            /// Static, so it is started with a type and no instance.
            /// </summary>
            public static IEnumerator Twice(List<String> log, String tag)
            {
                log.Add(tag + "1");
                yield return null;
                log.Add(tag + "2");
            }
        }

        /// <summary>
        /// The trailing yield means the third MoveNext is the one that returns false, so removal
        /// comes one tick after the second log entry.
        /// </summary>
        private static IEnumerator Steps(List<String> log, String name)
        {
            log.Add(name + "1");
            yield return null;
            log.Add(name + "2");
            yield return null;
        }

        private static IEnumerator Waits(List<String> log, Gate gate)
        {
            yield return 0.3;
            log.Add("seconds");
            yield return new WaitForSeconds(0.3);
            log.Add("wait");
            yield return gate;
            log.Add("gate");
        }

        [Fact]
        public void TicksAdvanceEachCoroutineInTurnAndRemoveFinished()
        {
            Scheduler scheduler = new Scheduler();
            IScheduler byHand = scheduler;
            List<String> log = new List<String>();

            byHand.StartCoroutine(Steps(log, "a"));
            byHand.StartCoroutine(Steps(log, "b"));
            // Starting already ran each first step, before any tick.
            Assert.Equal(new[] { "a1", "b1" }, log);

            byHand.RunCoroutine();
            Assert.Equal(new[] { "a1", "b1", "a2", "b2" }, log);
            Assert.True(scheduler.HasCoroutine);

            // Both enumerators end on this tick, so nothing is logged and both are removed.
            byHand.RunCoroutine();
            Assert.Equal(4, log.Count);
            Assert.False(scheduler.HasCoroutine);
        }

        [Fact]
        public void NullEnumeratorStartsNothing()
        {
            Scheduler scheduler = new Scheduler();
            scheduler.StartCoroutine(null);
            Assert.False(scheduler.HasCoroutine);
        }

        [Fact]
        public void YieldsHoldTheCoroutineUntilTheyAreOver()
        {
            Scheduler scheduler = new Scheduler();
            List<String> log = new List<String>();
            Gate gate = new Gate();

            scheduler.StartCoroutine(Waits(log, gate));
            // The start already yielded 0.3, so this tick finds the wait unfinished and logs
            // nothing.
            scheduler.RunCoroutine();
            Assert.Empty(log);

            // One second is well past the 0.3 second wait, so the next tick resumes. The tick
            // after it shows the new wait holding.
            Thread.Sleep(1000);
            scheduler.RunCoroutine();
            Assert.Equal(new[] { "seconds" }, log);
            scheduler.RunCoroutine();
            Assert.Single(log);

            Thread.Sleep(1000);
            scheduler.RunCoroutine();
            Assert.Equal(new[] { "seconds", "wait" }, log);
            scheduler.RunCoroutine();
            Assert.Equal(2, log.Count);

            // Once opened, the coroutine runs to its end and is removed in this same tick.
            gate.Open = true;
            scheduler.RunCoroutine();
            Assert.Equal(new[] { "seconds", "wait", "gate" }, log);
            Assert.False(scheduler.HasCoroutine);
        }

        [Fact]
        public void StartByMethodNamePicksTheOverloadThatFits()
        {
            Scheduler scheduler = new Scheduler();
            Counter counter = new Counter();

            // The arguments after the name pick the overload, and each logs at start because the
            // first step runs immediately.
            scheduler.StartCoroutine(counter, null, "Count", "x", "y");
            scheduler.StartCoroutine(counter, null, "Count", 2, "y");
            Assert.Equal(new[] { "string xy", "int 2y" }, counter.Log);

            List<String> log = new List<String>();
            // A null target with a type starts the static method, and one tick takes it past its
            // yield.
            scheduler.StartCoroutine(null, typeof(Counter), "Twice", log, "s");
            scheduler.RunCoroutine();
            Assert.Equal(new[] { "s1", "s2" }, log);

            // A fresh scheduler, so HasCoroutine reflects only this start, which fits no overload
            // and starts nothing.
            Scheduler unfit = new Scheduler();
            unfit.StartCoroutine(counter, null, "Count", 1.5, "y");
            Assert.False(unfit.HasCoroutine);
        }

        [Fact]
        public void OwnThreadRunsCoroutinesUntilStopped()
        {
            Scheduler scheduler = new Scheduler();
            scheduler.IntervalTime = 5;
            List<String> log = new List<String>();

            scheduler.Start();
            Assert.True(scheduler.IsRuning);
            scheduler.StartCoroutine(Steps(log, "t"));
            Assert.True(SpinWait.SpinUntil(() => !scheduler.HasCoroutine, TimeSpan.FromSeconds(5)));
            Assert.Equal(new[] { "t1", "t2" }, log);

            // Stop runs on a task with a timeout, so a hang fails the test instead of blocking it.
            Assert.True(Task.Run(scheduler.Stop).Wait(TimeSpan.FromSeconds(5)));
            Assert.False(scheduler.IsRuning);

            // Coroutines started from this thread while another thread ticks.
            Scheduler busy = new Scheduler();
            Boolean done = false;
            Task ticking = Task.Run(() =>
            {
                // The Volatile read pairs with the write below so this loop sees done.
                while (!Volatile.Read(ref done))
                {
                    busy.RunCoroutine();
                }
            });
            for (Int32 i = 0; i < 100000; i++)
            {
                // Each enumerator yields one null and ends on its next MoveNext. The final tick
                // after the ticker stops clears any started after its last pass, so none may be
                // lost or left.
                busy.StartCoroutine(new Object[] { null }.GetEnumerator());
            }
            Volatile.Write(ref done, true);
            ticking.Wait();
            busy.RunCoroutine();
            Assert.False(busy.HasCoroutine);
        }
    }
}
