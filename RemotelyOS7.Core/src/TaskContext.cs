/*
 * A hand-made awaitable that registers itself under an id in a shared ConcurrentDictionary and
 * completes once. It completes either through Set with a result or through an optional timeout
 * timer with a default value. _ok goes from 0 to 1 while the first completion writes the result
 * and unregisters, then to 2 once the result is visible. The continuation runs on the thread pool,
 * started by whichever of SetCompleted or OnCompleted finds both a stored continuation and state
 * 2.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <typeparam name="T"></typeparam>
    public class TaskContext<T> : INotifyCompletion
    {
        public string Id { get; }

        /// <summary>
        /// This is also the awaiter flag that await checks first. A context already Set completes
        /// synchronously, while a timed-out one (false) goes through OnCompleted.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Holds default(T) after a timeout.
        /// </summary>
        private T _completedResult;

        private int _id;
        /// <summary>
        /// Null when timeoutSpan is 0 or less, in which case only Set completes the context.
        /// </summary>
        private System.Timers.Timer _timeoutTimer;
        private Action _continuationAction;
        private ConcurrentDictionary<int, object> _asyncWaiterQueue;
        /// <summary>
        /// 0 means pending, 1 means completing, and 2 means the result is ready.
        /// </summary>
        private int _ok = 0;

        /// <param name="p_asyncWaiterQueue"></param>
        /// <param name="pid"></param>
        /// <param name="timeoutSpan"></param>
        public TaskContext(ConcurrentDictionary<int, object> p_asyncWaiterQueue, int pid, int timeoutSpan)
        {
            _id = pid;
            _asyncWaiterQueue = p_asyncWaiterQueue;
            // Registering here overwrites any earlier entry with the same pid, and that earlier
            // waiter can no longer be found by id.
            _asyncWaiterQueue[pid] = this;
            if (timeoutSpan > 0)
            {
                _timeoutTimer = new System.Timers.Timer();
                _timeoutTimer.Elapsed += Timer_Elapsed;
                // The interval is in milliseconds. The timer repeats until SetCompleted stops it,
                // and later ticks are ignored by the CompareExchange.
                _timeoutTimer.Interval = timeoutSpan;
                _timeoutTimer.Start();
            }
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // A timeout completes with default(T) and leaves IsCompleted false.
            SetCompleted(default, false);
        }

        /// <param name="parameter"></param>
        public void Set(T parameter)
        {
            SetCompleted(parameter, true);
        }

        private void SetCompleted(T parameter, bool isCompleted)
        {
            // Only the first of Set or the timeout gets past this point. Every later call does
            // nothing.
            if (Interlocked.CompareExchange(ref _ok, 1, 0) == 0)
            {
                _completedResult = parameter;
                IsCompleted = isCompleted;

                _timeoutTimer?.Stop();

                // The removal is by id, so if SetForSignal already removed the entry, nothing
                // changes here.
                if (_asyncWaiterQueue.ContainsKey(_id))
                {
                    _asyncWaiterQueue.TryRemove(_id, out _);
                }
                // 结果已写好：之后登记的后续由 OnCompleted 调用
                Interlocked.Exchange(ref _ok, 2);

                // Exchange takes the continuation and clears it, so it runs at most once even if
                // OnCompleted races with this code. The work runs on the thread pool rather than
                // on the thread that completed the context.
                Task.Run(() =>
                {
                    Interlocked.Exchange(ref _continuationAction, null)?.Invoke();
                });
            }
        }

        /// <param name="continuation"></param>
        public void OnCompleted(Action continuation)
        {
            // The continuation is stored before the state is read. If completion finished before
            // the store, _ok is already 2 and this call runs it. Otherwise, SetCompleted's
            // Task.Run picks it up.
            Interlocked.Exchange(ref _continuationAction, continuation);
            if (Volatile.Read(ref _ok) == 2 && Interlocked.Exchange(ref _continuationAction, null) is { } action)
            {
                Task.Run(action);
            }
        }

        /// <returns></returns>
        public TaskContext<T> GetAwaiter()
        {
            // The context is its own awaiter, which makes await new TaskContext<T>(...) possible.
            return this;
        }

        /// <returns></returns>
        public T GetResult()
        {
            // Returns default(T) after a timeout.
            return _completedResult;
        }
    }
}
