using System.ComponentModel;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 通讯接口
    /// </summary>
    public interface IConnection: INotifyPropertyChanged
    {
        /// <summary>
        /// 连接ID
        /// </summary>
        int ConnectionId { get; }
        /// <summary>
        /// 是否连接
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// 设置Socket底层参数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        Task SetOption(int key,int val);
        /// <summary>
        /// 读数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="lenght"></param>
        /// <returns>串口返回实际读取到长度 : Socket返回总长度 </returns>
        Task<int> ReadAsync(byte[] data,int offset,int lenght);
        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="lenght"></param>
        /// <returns>_serialPort返回实际写入长度 : Socket返回总长度 </returns>
        Task<int> WriteAsync(byte[] data,int offset,int lenght);
        /// <summary>
        /// 关闭通道
        /// </summary>
        Task Close();
    }
}
