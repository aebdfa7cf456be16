// Stand-in for the AForge.Video library, which no package registry here serves: only the
// members that the project calls, written from its callers.
using System;
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    /// <summary>
    /// Carries one frame; the source disposes it once the handlers have returned.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    /// <summary>
    /// Only used as a type by the project (VideoWrap.AsyncVideoSource).
    /// </summary>
    public class AsyncVideoSource
    {
    }
}
