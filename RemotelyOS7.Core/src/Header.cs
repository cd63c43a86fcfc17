using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 连接消息头
    /// </summary>
    public class Header : Dictionary<string, string>
    {

    }
}
