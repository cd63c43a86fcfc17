using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 异步上下文工具
    /// </summary>
    public class TaskContextUtils
    {
        // async 异步队列 没有调用 SetForSignal 方法之前在这里排队等待唤醒返回
        private ConcurrentDictionary<int, object> m_asyncWaiterQueue = new ConcurrentDictionary<int, object>();

        /// <summary>
        /// 释放所有结果类型为 T 的等待线程，其他类型的继续等待
        /// </summary>
        public void ReleaseSignal<T>()
        {
            // Set 会把等待者移出队列
            foreach (var task in m_asyncWaiterQueue.Values.ToArray())
            {
                // 通知这个 task 可以返回结果了
                if (task is TaskContext<T> taskContext)
                {
                    // Set removes entries from the dictionary, which is why the values are copied
                    // with ToArray first.
                    taskContext.Set(default);
                }
            }
        }

        /// <summary>
        /// 等待信号,设置某个异步task开始等待返回
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pid"></param>
        /// <param name="ptimeoutSpan"></param>
        /// <returns></returns>
        public async Task<T> WaitForSignal<T>(int pid, int ptimeoutSpan = 0)
        {
            // The constructor registers the waiter before anything is awaited. That lets a request
            // register before sending. A timeout of 0 or less means no timer.
            return await new TaskContext<T>(m_asyncWaiterQueue, pid, ptimeoutSpan);
        }

        /// <summary>
        /// 指定 ID 的等待线程是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsWaiting(int id)
        {
            // True for a waiter of any result type.
            return m_asyncWaiterQueue.ContainsKey(id);
        }

        /// <summary>
        /// 设置异步线程结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool SetForSignal<T>(int id, T parameter)
        {
            // The entry is removed even if it holds a waiter of another type. The cast then gives
            // null, nothing is set, that waiter stays pending, and true is still returned.
            if (m_asyncWaiterQueue.TryRemove(id, out var pair))
            {
                (pair as TaskContext<T>)?.Set(parameter);
                return true;
            }

            return false;
        }
    }
}
