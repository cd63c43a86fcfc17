using System.Collections.Concurrent;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 会话容器
    /// </summary>
    public class SessionCollection:ConcurrentDictionary<long,SessionContext>,ISessionCollection
    {
        
    }
}
