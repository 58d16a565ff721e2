/*
 * The wait condition a coroutine yields; the scheduler resumes the coroutine once this returns
 * true.
 */
using System;

namespace Lib.Coroutine
{
    public interface IYieldInstruction
    {
        Boolean CanContinue();
    }
}
