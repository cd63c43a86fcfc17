/*
 * MessagePack helpers that share one options object. Native DateTime handling comes first, then
 * contractless resolution that also reaches private members, so plain types serialize without
 * attributes.
 */
using MessagePack;
using MessagePack.Resolvers;

namespace RemotelyOS7.Core.Utils
{
    /// <summary>
    ///     MessagePack 序列化工具
    /// </summary>
    public static class SerializerUtils
    {
        /// <summary>
        /// CompositeResolver tries its resolvers in order. NativeDateTimeResolver stores DateTime
        /// in binary form, which keeps its Kind, before the contractless resolver handles the
        /// remaining types.
        /// </summary>
        public static readonly MessagePackSerializerOptions Options =MessagePackSerializerOptions.Standard.WithResolver(
            CompositeResolver.Create(NativeDateTimeResolver.Instance, ContractlessStandardResolverAllowPrivate.Instance));

        /// <summary>
        ///     序列化流
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize<T>(this T obj)
        {
            // Serializes by the static type T, so a value typed as a base class is written with
            // the base class's shape.
            return MessagePackSerializer.Serialize(obj,Options);
        }

        /// <summary>
        ///     根据类型反序列化
        /// </summary>
        /// <returns></returns>
        public static T DeserializeA<T>(byte[] data)
        {
            // A plain static method rather than an extension, and without Deserialize's new()
            // constraint.
            return MessagePackSerializer.Deserialize<T>(data,Options);
        }
        
        /// <summary>
        ///     根据类型反序列化
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T Deserialize<T>(this byte[] data)where T:new()
        {
            return MessagePackSerializer.Deserialize<T>(data,Options);
        }
    }
}
