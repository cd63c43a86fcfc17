using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 变量存储
    /// </summary>
    public class Store:Dictionary<string,string>
    {
        
    }
}
