using System;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包处理标识
    /// </summary>
    [Flags]
    public enum Switch : byte
    {
        /// <summary>
        /// 空闲响应
        /// </summary>
        None = 0,

        /// <summary>
        /// 处理正常
        /// </summary>
        OK = 1,

        /// <summary>
        /// 处理失败
        /// </summary>
        No = 2,

        /// <summary>
        /// 无响应
        /// </summary>
        Nores = 36,

        /// <summary>
        /// 异常
        /// </summary>
        Exception = 68,

        /// <summary>
        /// 服务端拒绝
        /// </summary>
        ServRejected = 128,

        /// <summary>
        /// 默认
        /// </summary>
        Default = None
    }
}
