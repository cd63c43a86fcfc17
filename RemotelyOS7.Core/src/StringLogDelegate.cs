namespace RemotelyOS7.Core
{
    /// <summary>
    /// 日志输出委托
    /// </summary>
    /// <param name="log"></param>
    public delegate void StringLogDelegate(string log);
}
