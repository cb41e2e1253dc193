/*
 * Captures libvlc's last error text at construction and returns it as Message.
 */
using System;
using System.Runtime.InteropServices;

namespace VLCInt
{
    internal class VlcException : Exception
    {
        protected string _err;

        public VlcException()
            : base()
        {
            IntPtr ptr = LibVLC.libvlc_errmsg();
            // A zero pointer means no message was recorded, so fixed text is used.
            _err = ptr != IntPtr.Zero ? Marshal.PtrToStringAnsi(ptr) : "VLC Exception";
        }

        public override string Message
        {
            get
            {
                return _err;
            }
        }
    }
}
