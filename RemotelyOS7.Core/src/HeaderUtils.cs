/*
 * Extension helpers that build a HeaderBase subclass from raw bytes through FromBuffer, and turn a
 * header back into a byte array through ToBytes.
 */
namespace RemotelyOS7.Core
{
    public static class HeaderUtils
    {
        /// <param name="header"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T ToHeader<T>(this byte[] header)where T:HeaderBase, new()
        {
            var res = new T();
            res.FromBuffer(header);
            return res;
        }
        
        /// <param name="header"></param>
        /// <returns></returns>
        public static byte[] ToHeaderData(this HeaderBase header)
        {
            // Copies the list returned by ToBytes into a new array.
            return header.ToBytes().ToArray();
        }
    }
}
