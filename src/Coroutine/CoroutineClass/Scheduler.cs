/*
 * Runs coroutines cooperatively on one background thread. StartCoroutine advances an enumerator to
 * its first yield and queues it. Every IntervalTime milliseconds the thread calls RunCoroutine,
 * which resumes each queued coroutine whose wait has ended and drops the ones that finish. Start
 * returns only after the thread has marked itself running, using a Monitor handshake on the thread
 * object. Methods can also be started by name through reflection, and ActiveScheduler exposes one
 * shared static instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using System.Reflection;

namespace Lib.Coroutine
{
    public class Scheduler : IScheduler
    {
        /// <summary>
        /// Shared between callers of StartCoroutine and the scheduler thread, which add and remove
        /// entries while locking the list itself.
        /// </summary>
        private List<Coroutine> coroutines;

        private Thread thScheduler;
        /// <summary>
        /// Set true by the scheduler thread and cleared by Stop; the loop exits after its current
        /// pass once it sees false.
        /// </summary>
        private bool isRuning;
        private int intervalTime;

        private static Scheduler activeScheduler = new Scheduler();

        public static Scheduler ActiveScheduler
        {
            get
            {
                return activeScheduler;
            }
        }

        public Scheduler()
        {
            coroutines = new List<Coroutine>();
            intervalTime = 30;  //30毫秒
        }

        //间隔时间,单位:毫秒
        public Int32 IntervalTime
        {
            get
            {
                return intervalTime;
            }
            set
            {
                intervalTime = value;
            }
        }

        public Boolean HasCoroutine
        {
            get
            {
                return coroutines.Count > 0;
            }
        }

        public Boolean IsRuning
        {
            get
            {
                return isRuning;
            }
        }

        /// <summary>
        /// Thread body: it sets the running flag before pulsing, so Start's waiting caller always
        /// sees IsRuning as true when it returns.
        /// </summary>
        private void ThreadRuning()
        {
            isRuning = true;
            Console.WriteLine("scheduler started");
            lock (thScheduler)
            {
                Monitor.Pulse(thScheduler);     //脉冲信号
            }
            while (isRuning)
            {
                RunCoroutine();
                Thread.Sleep(intervalTime);
            }
        }

        /// <summary>
        /// The lock is held from before thScheduler.Start() until Wait releases it. The new thread
        /// must take the same lock before it can pulse, so the pulse cannot arrive before Wait is
        /// listening.
        /// </summary>
        public void Start()
        {
            if (isRuning)
            {
                return;
            }
            Console.WriteLine("scheduler starting");
            thScheduler = new Thread(ThreadRuning);
            lock (thScheduler)
            {
                thScheduler.Start();
                Monitor.Wait(thScheduler);       //等待信号
            }
        }

        /// <summary>
        /// Join blocks the caller until the running pass and its sleep finish, which can take up to
        /// one interval after the flag is cleared.
        /// </summary>
        public void Stop()
        {
            if (!isRuning)
            {
                return;
            }
            Console.WriteLine("scheduler ending");
            isRuning = false;
            if (thScheduler != null)
            {
                thScheduler.Join();
                thScheduler = null;
            }
            Console.WriteLine("scheduler end");
        }

        public void StartCoroutine(IEnumerator enumerator)
        {
            if (enumerator == null)
            {
                return;
            }

            //第一步，把枚举器的下一个状态执行好然后把yield返回的状态赋值给协程

            Coroutine coroutine = new Coroutine()
            {
                Enumerator = enumerator         //把枚举器赋值给协程
            };
            // The body runs up to its first yield right away on the caller's thread, and the value
            // it yields sets the first wait.
            enumerator.MoveNext();
            coroutine.setYield(enumerator.Current);
            lock (coroutines)
            {
                coroutines.Add(coroutine);
            }
        }

        /// <summary>
        /// Searches objType, or obj's type when objType is null, across both public and non-public
        /// and both static and instance methods. With arguments, it picks the first method of that
        /// name whose parameter count matches and whose parameter types each accept the given
        /// argument; for example, Run(int) matches {5}. With no arguments, it takes the first
        /// method of that name whatever its parameters.
        /// </summary>
        public void StartCoroutine(Object obj, Type objType, string methodName, params Object[] methodParams)
        {
            if (objType == null && obj != null)
            {
                objType = obj.GetType();
            }
            //获取这个类型所有的方法
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            MethodInfo[] methodInfos = objType.GetMethods(bindingFlags);
            //通过方法名和参数匹配来找到对应的方法
            MethodInfo methodInfo = null;
            if (methodInfos != null)
            {
                for (int i = 0; i < methodInfos.Length; i++)
                {
                    if (methodInfos[i].Name.Equals(methodName))
                    {
                        if (methodParams.Length > 0)
                        {
                            ParameterInfo[] parameterInfos = methodInfos[i].GetParameters();
                            if (parameterInfos == null || parameterInfos.Length != methodParams.Length)
                            {
                                continue;
                            }
                            int j = 0;
                            for (; j < methodParams.Length; j++)
                            {
                                if (!parameterInfos[j].ParameterType.IsInstanceOfType(methodParams[j]))
                                {
                                    break;
                                }
                            }
                            if (j < methodParams.Length)
                            {
                                continue;
                            }
                        }
                        methodInfo = methodInfos[i];
                        break;
                    }
                }
            }
            if (methodInfo != null)
            {
                IEnumerator enumerator;
                // A static method is invoked without a target. A result that is not an IEnumerator
                // makes the cast throw, and a null result starts nothing.
                if (methodInfo.IsStatic)
                {
                    //静态方法
                    enumerator = (IEnumerator)methodInfo.Invoke(null, methodParams);
                }
                else
                {
                    //非静态方法
                    enumerator = (IEnumerator)methodInfo.Invoke(obj, methodParams);
                }
                if (enumerator != null)
                {
                    StartCoroutine(enumerator);
                }
            }
        }

        /// <summary>
        /// Makes one pass over the queue. It advances each coroutine at most once, and only when it
        /// has no wait or its wait reports it can continue.
        /// </summary>
        public void RunCoroutine()
        {
            for (int i = 0; i < coroutines.Count; i++)
            {
                Coroutine coroutine;
                lock (coroutines)
                {
                    coroutine = coroutines[i];
                }
                if (coroutine.Yield == null || coroutine.Yield.CanContinue())
                {
                    if (coroutine.Enumerator.MoveNext())
                    {
                        coroutine.setYield(coroutine.Enumerator.Current);
                    }
                    else
                    {
                        lock (coroutines)
                        {
                            // After a removal the next coroutine shifts into slot i, so stepping i
                            // back keeps it from being skipped.
                            coroutines.RemoveAt(i--);       //--先取值以后进行减1
                        }
                    }
                }
            }
        }
    }
}
