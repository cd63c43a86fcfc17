namespace RemotelyOS7.Core.Enums
{
    /// <summary>
    /// 控制器角色
    /// </summary>
    public enum ControlleRole
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,

        /// <summary>
        /// 命令
        /// </summary>
        Command = 1,

        /// <summary>
        /// 发布
        /// </summary>
        Publish = 2,

        /// <summary>
        /// 订阅
        /// </summary>
        Subscribe = 3,
    }
}
