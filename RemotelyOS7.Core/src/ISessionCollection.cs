using System.Diagnostics.CodeAnalysis;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 会话集合接口
    /// </summary>
    public interface ISessionCollection
    {
        /// <summary>
        /// 根据连接ID获取会话
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool TryGetValue(long key, [MaybeNullWhen(false)] out SessionContext value);
    }
}
