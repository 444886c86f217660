/*
 * MqlString reads and writes strings in native memory it does not own, as zero-terminated UTF-16
 * little-endian bytes. Message is a plain pair of string properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalreTra
{
    public struct Message
    {
        public string Guid
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }
    }

    public class MqlString
    {
        readonly IntPtr _pointer;

        public MqlString(IntPtr pointer)
        {
            _pointer = pointer;
        }

        /// <summary>
        /// The length is the first even byte offset holding zero. For example, bytes 41 00 42 00 00
        /// 00 stop at offset 4 and decode to "AB". The scan has no upper bound, so the memory must
        /// contain that terminator.
        /// </summary>
        public string Get()
        {
            int len;
            for (int i = 0; ; i += 2)
            {
                if (Marshal.ReadByte(_pointer, i) == '\0')
                {
                    len = i;
                    break;
                }
            }
            var buffer = new byte[len];
            for (int i = 0; i < len; i++)
                buffer[i] = Marshal.ReadByte(_pointer, i);
            return Encoding.Unicode.GetString(buffer);
        }

        /// <summary>
        /// Writes the UTF-16 bytes and then a single zero byte at offset buffer.Length. The target
        /// must hold at least buffer.Length plus one bytes.
        /// </summary>
        public void Set(string value)
        {
            byte[] buffer = Encoding.Unicode.GetBytes(value);
            for (int i = 0; i < buffer.Length; i++)
                Marshal.WriteByte(_pointer, i, buffer[i]);
            
            Marshal.WriteByte(_pointer, buffer.Length, 0);
        }
    }
	}
