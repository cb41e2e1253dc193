using System;
using System.Text;

namespace VLCInt
{
    /// <summary>
    /// Tracks play and pause in managed flags, because the native state is never queried here.
    /// </summary>
    internal class VlcMediaPlayer : IDisposable
    {
        // handle is a reference to something in the VLC framework
        internal IntPtr Handle;

        // managed vars referring to the state of the player
        private bool playing = false;
        private bool paused = false;

        // the hwnd for the image source
        private IntPtr drawable;

        // Constructor let's the user use a media that was constructed using the VlcMedia class
        public VlcMediaPlayer(VlcMedia media)
        {
            // The player is built from the media's handle, so the media must still be valid at
            // this point.
            this.Handle = LibVLC.libvlc_media_player_new_from_media(media.Handle);

            if (Handle == IntPtr.Zero)
                throw new VlcException();
        }

        // clean up here
        public void Dispose()
        {
            LibVLC.libvlc_media_player_release(Handle);
        }

        // the hwnd of the window with the media opened
        public IntPtr Drawable
        {
            get
            {
                return drawable;
            }
            set
            {
                // The window is passed to libvlc first and only then remembered, so the stored
                // value matches what libvlc was given. Under X11 the handle is an X window id,
                // which libvlc takes through set_xwindow; set_hwnd there disables video output.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    LibVLC.libvlc_media_player_set_xwindow(Handle, (uint)value.ToInt64());
                else
                    LibVLC.libvlc_media_player_set_hwnd(Handle, value);
                drawable = value;
            }
        }

        // how do we set the media
        public VlcMedia Media
        {
            get
            {
                // Each read wraps the native pointer in a new VlcMedia, and disposing that object
                // releases the pointer.
                IntPtr ptr = LibVLC.libvlc_media_player_get_media(Handle);

                if (ptr == IntPtr.Zero)
                    return null;
                else
                    return new VlcMedia(ptr);
            }
            set
            {
                LibVLC.libvlc_media_player_set_media(Handle, value.Handle);
            }
        }

        public bool IsPlaying
        {
            get
            {
                // Paused counts as not playing, so detector events are ignored while paused.
                return (playing && !paused);
            }
        }

        public bool IsPaused
        {
            get
            {
                return (playing && paused);
            }
        }

        public bool IsStopped
        {
            get
            {
                return (!playing);
            }
        }

        // several methods of the player class
        public void Play()
        {
            // Flags change only when libvlc accepts the call; on -1 the previous state is kept.
            if (LibVLC.libvlc_media_player_play(Handle) == -1)
                throw new VlcException();
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            LibVLC.libvlc_media_player_pause(Handle);
            // libvlc pause toggles, so the paused flag flips only while playing; when stopped it
            // stays false.
            if (playing)
                paused = !paused;
        }

        public void Stop()
        {
            LibVLC.libvlc_media_player_stop(Handle);
            playing = false;
            paused = false;
        }

        /// <summary>
        /// Saves a snapshot of the current playback item.
        /// </summary>
        /// <param name="path">The image path</param>
        public void Snapshot(string path)
        {
            // The current video size is read first so the snapshot keeps the source resolution; 0
            // selects the first video output.
            int x = 0, y = 0;
            LibVLC.libvlc_video_get_size(this.Handle, 0, out x, out y);
            // libvlc writes the file itself, so the path gets this system's separators.
            LibVLC.libvlc_video_take_snapshot(this.Handle, 0, path.Replace('\\', System.IO.Path.DirectorySeparatorChar), x, y);
        }

        /// <summary>
        /// Change the deinterlace filter as well as mode.
        /// </summary>
        /// <param name="mode"></param>
        public void SetDeinterlace(DeinterlaceMode mode)
        {
            // Null switches deinterlacing off in libvlc, which the "off" name would not do.
            if (mode == DeinterlaceMode.off)
            {
                LibVLC.libvlc_video_set_deinterlace(this.Handle,null);
                return;
            }
            // The enum name is the libvlc filter name, for example DeinterlaceMode.x gives "x".
            byte[] deint = Encoding.UTF8.GetBytes(mode.ToString() + "\0");
            LibVLC.libvlc_video_set_deinterlace(this.Handle,deint);
        }
    }
}
