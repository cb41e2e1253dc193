/*
 * Wraps one libvlc media handle: the public constructor creates it from an instance and a locator,
 * throwing VlcException on failure; SetOption adds input options; Dispose releases it. The
 * internal constructor adopts a handle from the player's Media getter.
 */
using System;

// see http://developer.videolan.org/doxygen/d0/de2/vlc_2libvlc_8h.html for wrapper reference

namespace VLCInt
{
    internal class VlcMedia : IDisposable
    {
        internal IntPtr Handle;

        #region Constructors
        public VlcMedia(VlcInstance instance, string url)
        {
            Handle = LibVLC.libvlc_media_new_location(instance.Handle, url);

            if (Handle == IntPtr.Zero)
                throw new VlcException();
        }

        public void SetOption(string options)
        {
            LibVLC.libvlc_media_add_option(Handle, options);
        }

        internal VlcMedia(IntPtr handle)
        {
            this.Handle = handle;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            LibVLC.libvlc_media_release(Handle);
        }
        #endregion
    }
}
