using System;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 信息包连接接口
    /// </summary>
    public interface IPacketReaderConnection
    {
        #region 状态/标识
        /// <summary>
        /// 用于表示当前连接的消息头
        /// </summary>
        Header Header { get; }
        /// <summary>
        /// 客户端参数
        /// </summary>
        NetworkClientContext ClientContext { get; }
        /// <summary>
        /// 连接ID
        /// </summary>
        long ConnectionId { get; }
        /// <summary>
        /// 是否连接
        /// </summary>
        bool IsConnected { get; }
        #endregion

        /// <summary>
        /// 连接
        /// </summary>
        IConnection Source { get; }

        #region 数据交互
        /// <summary>
        /// 等待返回信息包
        /// </summary>
        /// <returns></returns>
        Task<IPacketReader> WaitForDataPacket(int messageId, int timeout = -1);

        /// <summary>
        /// 发送尝试播放锁
        /// <br/>
        /// 独占发送 资源锁。
        /// <br/>
        /// 在同一时间点 只能由一个异步线程获得锁。
        /// <br/>
        /// 除非 IPacketReaderConnection 被释放。
        /// <br/>
        /// 超出范围 引起的任何只读部分的线程操作都会导致异常。
        /// </summary>
        /// <param name="func"></param>
        Task SendTryLock(Func<Task> func);

        /// <summary>
        /// 发送信息包
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <returns></returns>
        Task<int> SendAsync(byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1);

        /// <summary>
        /// 发送信息包然后等待响应
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <returns></returns>
        Task<int> SendAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None,
            QoS qoS = QoS.QoS1);

        /// <summary>
        /// 发送请求，收到回应后返回对应响应数据区的内容
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<IPacketReader> RequestDataAsync(byte[] data, long target, Switch switchs = Switch.None,
            QoS qoS = QoS.QoS1, int timeout = -1);

        /// <summary>
        /// 发送请求，收到回应后返回对应响应数据区的内容
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<IPacketReader> RequestDataAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None,
            QoS qoS = QoS.QoS1, int timeout = -1);

        /// <summary>
        /// 发送请求，收到回应后返回对应响应数据区的内容
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<Response> RequestAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None,
            QoS qoS = QoS.QoS1, int timeout = -1);

        /// <summary>
        /// 发送请求，收到回应后返回对应响应数据区的内容
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        Task<Response> RequestAsync(byte[] data, long target, Switch switchs = Switch.None,
            QoS qoS = QoS.QoS1, int timeout = -1);
        #endregion

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <returns></returns>
        Task RunAsync();

        /// <summary>
        /// 关闭服务
        /// </summary>
        /// <returns></returns>
        Task StopAsync();
    }
}
