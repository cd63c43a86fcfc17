namespace RemotelyOS7.Core.Models
{
    /// <summary>
    /// 授权的响应
    /// </summary>
    [MemoryPack.MemoryPackable]
    public partial struct AuthorizationResponse
    {
        /// <summary>
        /// 目标连接ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 是否授权
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// 信息
        /// </summary>
        public string Message { get; set; }
    }
}
