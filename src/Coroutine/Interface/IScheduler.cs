/*
 * Contract for queuing a coroutine and running one scheduling pass over it.
 */
using System.Collections;

namespace Lib.Coroutine
{
    public interface IScheduler
    {
        void StartCoroutine(IEnumerator enumerator);

        void RunCoroutine();
    }
}
