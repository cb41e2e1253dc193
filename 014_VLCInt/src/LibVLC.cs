/*
 * Declares the native libvlc entry points that the wrappers in this program call, all with the
 * Cdecl convention, plus the deinterlace modes they pass on. Handles are returned as IntPtr and
 * passed back in: an instance creates media, media creates a player, and the player owns playback,
 * drawing target and snapshots.
 */
using System;
using System.Runtime.InteropServices;

namespace VLCInt
{
    /// <summary>
    /// Describes video deinterlace modes.
    /// </summary>
    public enum DeinterlaceMode
    {
        /// <summary>
        /// VlcMediaPlayer.SetDeinterlace sends a member's name followed by a NUL byte, so renaming
        /// or recasing a member changes the filter requested, while off sends null instead.
        /// </summary>
        off, discard, blend, mean, bob, linear, x, yadif, yadif2x
    }

    /// <summary>
    /// All the interop for the LibVLC library. See libvlc documentation for reference about the functions.
    /// </summary>
    static class LibVLC
    {

        #region libvlc.dll Imports

        
        /// <summary>
        /// argv goes out as an array of ANSI C strings, and argc is expected to equal its length.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_new(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_release(IntPtr instance);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_new_location(IntPtr p_instance, [MarshalAs(UnmanagedType.LPStr)] string psz_mrl);
        
        /// <summary>
        /// Options only apply if added before the media is handed to a player, which is the order
        /// OpenMedia follows.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_add_option(IntPtr p_meta_desc, [MarshalAs(UnmanagedType.LPStr)] string options);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_release(IntPtr p_meta_desc);
        
        /// <summary>
        /// VlcMediaPlayer throws VlcException when this returns IntPtr.Zero.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_new_from_media(IntPtr media);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_release(IntPtr player);
        
        /// <summary>
        /// VlcMediaPlayer.Drawable uses this on non-Unix platforms.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_set_hwnd(IntPtr player, IntPtr drawable);
        
        /// <summary>
        /// Under X11 the window id is passed as an unsigned 32-bit value.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_set_xwindow(IntPtr player, uint drawable);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_get_media(IntPtr player);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_set_media(IntPtr player, IntPtr media);
        
        /// <summary>
        /// A result of -1 means failure, and VlcMediaPlayer.Play then throws VlcException.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern int libvlc_media_player_play(IntPtr player);
        
        /// <summary>
        /// This toggles pause, so VlcMediaPlayer flips its own paused flag to match.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_pause(IntPtr player);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_stop(IntPtr player);
        
        /// <summary>
        /// Here num 0 selects the first video output, and the width and height come from
        /// libvlc_video_get_size.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_video_take_snapshot(IntPtr player, int num, [MarshalAs(UnmanagedType.LPStr)] string path, int i_width, int i_height);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern int libvlc_video_get_size(IntPtr player, int num, out int outX, out int outY);
        
        /// <summary>
        /// The byte array must end in a NUL byte, and null disables deinterlacing.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_video_set_deinterlace(IntPtr player, [MarshalAs(UnmanagedType.LPArray)] byte[] deint);
        
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_clearerr();
        /// <summary>
        /// This returns a pointer to the last error text, or zero, which VlcException converts.
        /// </summary>
        [DllImport("libvlc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_errmsg();

        #endregion
    }
}
