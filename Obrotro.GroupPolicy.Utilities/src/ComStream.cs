using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// A COM IStream over a .NET stream, for engine calls that read or write documents and
    /// schemas. Disposing it closes the stream.
    /// </summary>
    public sealed class ComStream : IStream, IDisposable
    {
        private readonly Stream _stream;

        public ComStream(Stream stream)
        {
            _stream = stream;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int total = 0, read;
            // Stream.Read may return fewer bytes than asked, so reading repeats until cb bytes
            // arrive or the stream ends. A total below cb means the end was reached.
            while (total < cb && (read = _stream.Read(pv, total, cb - total)) > 0)
            {
                total += read;
            }
            // IStream callers may pass a null pointer when they do not want the count.
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, total);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                // Stream.Write either writes all cb bytes or throws, so cb is the count written.
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast depends on STREAM_SEEK_SET, CUR and END having the same values 0, 1 and 2
            // as SeekOrigin Begin, Current and End.
            long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the type and size are filled in. grfStatFlag is ignored and no name is
            // returned.
            pstatstg = new STATSTG { type = 2 /* STGTY_STREAM */, cbSize = _stream.Length };
        }

        public void Commit(int grfCommitFlags)
        {
            _stream.Flush();
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new NotSupportedException();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // The ComStream owns the wrapped stream: disposing it closes that stream.
            _stream.Dispose();
        }
    }
}
