/*
 * Reads a zero-terminated native string as UTF-8: it scans for the terminator, copies the bytes
 * before it, then decodes them.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace WhisperSharp.Extension;

public static class IntPtrExtension
{
    public static string ToUtf8String(this IntPtr source)
    {
        var length = 0;
        // The terminator is not counted, so a buffer whose first byte is zero gives an empty
        // string.
        while (Marshal.ReadByte(source, length) != 0)
        {
            length++;
        }
        var buf = new byte[length];
        Marshal.Copy(source, buf, 0, buf.Length);
        return Encoding.UTF8.GetString(buf);
    }
}
