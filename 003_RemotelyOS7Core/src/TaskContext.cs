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

        public bool IsCompleted { get; set; }

        private T _completedResult;

        private int _id;
        private System.Timers.Timer _timeoutTimer;
        private Action _continuationAction;
        private ConcurrentDictionary<int, object> _asyncWaiterQueue;
        private int _ok = 0;

        /// <param name="p_asyncWaiterQueue"></param>
        /// <param name="pid"></param>
        /// <param name="timeoutSpan"></param>
        public TaskContext(ConcurrentDictionary<int, object> p_asyncWaiterQueue, int pid, int timeoutSpan)
        {
            _id = pid;
            _asyncWaiterQueue = p_asyncWaiterQueue;
            _asyncWaiterQueue[pid] = this;
            if (timeoutSpan > 0)
            {
                _timeoutTimer = new System.Timers.Timer();
                _timeoutTimer.Elapsed += Timer_Elapsed;
                _timeoutTimer.Interval = timeoutSpan;
                _timeoutTimer.Start();
            }
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            SetCompleted(default, false);
        }

        /// <param name="parameter"></param>
        public void Set(T parameter)
        {
            SetCompleted(parameter, true);
        }

        private void SetCompleted(T parameter, bool isCompleted)
        {
            if (Interlocked.CompareExchange(ref _ok, 1, 0) == 0)
            {
                IsCompleted = isCompleted;
                _completedResult = parameter;

                _timeoutTimer?.Stop();

                if (_asyncWaiterQueue.ContainsKey(_id))
                {
                    _asyncWaiterQueue.TryRemove(_id, out _);
                }

                Task.Run(() =>
                {
                    if (_continuationAction != null)
                    {
                        _continuationAction();
                        _continuationAction = null;
                    }
                });
            }
        }

        /// <param name="continuation"></param>
        public void OnCompleted(Action continuation)
        {
            _continuationAction = continuation;
        }

        /// <returns></returns>
        public TaskContext<T> GetAwaiter()
        {
            return this;
        }

        /// <returns></returns>
        public T GetResult()
        {
            return _completedResult;
        }
    }
}
