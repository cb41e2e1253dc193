using System;

// see http://developer.videolan.org/doxygen/d0/de2/vlc_2libvlc_8h.html for wrapper reference

namespace VLCInt
{
    /// <summary>
    /// Owns one libvlc instance handle; every media and player in this program is created from it.
    /// </summary>
    internal class VlcInstance : IDisposable
    {
        // Handle is a pointer to something in VLC. we don't need to know
        internal IntPtr Handle;

        public VlcInstance(string[] args)
        {
            // The argument count passed to libvlc is always the array length, so args must not be
            // null.
            Handle = LibVLC.libvlc_new(args.Length, args);

            if (Handle == IntPtr.Zero)
                throw new VlcException();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all memory denominted bu VLC
        /// </summary>
        public void Dispose()
        {
            // Releasing the instance while media or players created from it are still in use
            // leaves their handles dangling.
            LibVLC.libvlc_release(Handle);
        }

        #endregion
    }
}
