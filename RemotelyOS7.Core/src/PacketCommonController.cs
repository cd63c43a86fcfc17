namespace RemotelyOS7.Core
{
    /// <summary>
    /// 客户端控制器基类
    /// </summary>
    public abstract class PacketCommonController : PacketControllerBase
    {

    }
}
