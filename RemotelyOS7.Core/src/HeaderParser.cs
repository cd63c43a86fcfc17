/*
 * Decodes a packet's data area as UTF-8 JSON and copies each top-level property of the object into
 * a Header as a string. It returns false when the text is not a JSON object.
 */
using System;
using System.Text;
using System.Text.Json.Nodes;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 头部信息解析器
    /// </summary>
    public class HeaderParser
    {
        /// <summary>
        /// 尝试解析头部
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        public static bool TryParse(IDataPacket packet, out Header header)
        {
            header = new Header();
            JsonObject? json;
            try
            {
                // The whole Buffer is decoded, not the Offset/Length range. Parse errors and a
                // root that is not an object (AsObject throws) both land in the catch. A literal
                // null gives null, and that returns false.
                json = JsonNode.Parse(Encoding.UTF8.GetString(packet.Buffer))?.AsObject();
            }
            catch (Exception)
            {
                // 不是JSON对象
                return false;
            }
            if (json != null)
            {
                foreach (var item in json)
                {
                    // Nested objects and arrays are stored as their JSON text. A JSON null value
                    // stores null.
                    header[item.Key] = item.Value?.ToString();
                }

                return true;
            }

            return false;
        }
    }
}
