/*
 * Wraps one enumerator together with the wait condition from its latest yield, and turns each
 * yielded value into that condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lib.Coroutine
{
    public class Coroutine
    {

        public IEnumerator Enumerator;
        public IYieldInstruction Yield;

        internal void setYield(Object yield)
        {
            if (yield == null)
            {
                Yield = null;
                return;
            }

            if (yield is IYieldInstruction)
            {
                Yield = (IYieldInstruction)yield;
                return;
            }

            double seconds;

            // A value whose text parses as a double, such as 2 or "0.5", becomes a timed wait; any
            // other value leaves the previous Yield in place.
            if (double.TryParse(yield.ToString(), out seconds))
            {
                Yield = new WaitForSeconds(seconds);
            }
        }
    }
}
