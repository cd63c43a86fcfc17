/*
 * Abstract base for binary headers that parse themselves from a byte array and write themselves
 * back as a byte list.
 */
using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    public abstract class HeaderBase
    {
        protected int Index { get; set; }

        /// <param name="header"></param>
        /// <returns></returns>
        public abstract bool FromBuffer(byte[] header);
        
        /// <returns></returns>
        public abstract List<byte> ToBytes();
    }
}
