using RemotelyOS7.Core.Utils;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 通用响应类型
    /// </summary>
    public class Response
    {
        /// <summary>
        /// 成功的响应
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Response Ok(byte[] data)
        {
            return GetResponse(true, data);
        }


        /// <summary>
        /// 成功的响应
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o"></param>
        /// <returns></returns>
        public static Response Ok<T>(T o)
        {
            return GetResponse(true, SerializerUtils.Serialize<T>(o));
        }
        /// <summary>
        /// 成功的无返回响应
        /// </summary>
        /// <returns></returns>
        public static Response Ok()
        {
            // An empty Data makes GetData return default instead of deserialising.
            return GetResponse(true, new byte[0]);
        }
        /// <summary>
        /// 失败的无返回响应
        /// </summary>
        /// <returns></returns>
        public static Response No(byte[] data)
        {
            return GetResponse(false, data);
        }
        /// <summary>
        /// 失败的无返回响应
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static Response No<T>(T o)
        {
            return GetResponse(false, SerializerUtils.Serialize<T>(o));
        }
        /// <summary>
        /// 失败的无返回响应
        /// </summary>
        /// <returns></returns>
        public static Response No()
        {
            return GetResponse(false, new byte[0]);
        }
        private static Response GetResponse(bool isOK, byte[] data)
        {
            // The object initializer sets Data, which is required, so the required-member rule is
            // met.
            return new Response { IsOK = isOK, Data = data };
        }
        /// <summary>
        /// 响应状态标记
        /// </summary>
        public bool IsOK { get; private set; }
        /// <summary>
        /// Public setter, so Data can be replaced after creation, even on a shared instance.
        /// </summary>
        public required byte[] Data { get; set; }

        /// <summary>
        /// 响应的数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T? GetData<T>() where T : new()
        {
            // Empty data gives default: null for reference types, a zero value for structs.
            if (Data.Length == 0) return default;
            return Data.Deserialize<T>();
        }
        /// <summary>
        /// 从响应隐式转换<see langword="bool"/>
        /// </summary>
        /// <param name="response"></param>
        public static implicit operator bool(Response response)
        {
            // Lets a Response be tested directly, as in if (response). A null Response throws
            // NullReferenceException here.
            return response.IsOK;
        }
    }
}
