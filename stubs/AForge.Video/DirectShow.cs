// Stand-in for the AForge.Video.DirectShow library and the webcams behind it: a webcam is a
// device and is not rebuilt here. It lists STUB_WEBCAMS cameras (environment variable, 2 when it
// is not set), each with two modes, whose frames are made on the device's own thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; internal set; }
        public string MonikerString { get; internal set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            string nombre = Environment.GetEnvironmentVariable("STUB_WEBCAMS");
            int n = string.IsNullOrEmpty(nombre) ? 2 : int.Parse(nombre);
            for (int i = 0; i < n; i++)
                Add(new FilterInfo { Name = "Stand-in webcam " + i, MonikerString = "stub-webcam:" + i });
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; internal set; }
        public int AverageFrameRate { get; internal set; }
        public int MaximumFrameRate { get; internal set; }
    }

    /// <summary>
    /// Only used as a type by the project (VideoWrap.VideoSource).
    /// </summary>
    public class FileVideoSource
    {
    }

    public class VideoCaptureDevice
    {
        private readonly int numero;
        private Thread fil;
        private readonly ManualResetEvent arret = new ManualResetEvent(false);

        public event NewFrameEventHandler NewFrame;

        public VideoCapabilities[] VideoCapabilities { get; private set; }
        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning { get { return fil != null && fil.IsAlive; } }

        public VideoCaptureDevice(string deviceMoniker)
        {
            numero = int.Parse(deviceMoniker.Substring(deviceMoniker.IndexOf(':') + 1));
            VideoCapabilities = new[]
            {
                new VideoCapabilities { FrameSize = new Size(640, 480), AverageFrameRate = 30, MaximumFrameRate = 30 },
                new VideoCapabilities { FrameSize = new Size(320, 240), AverageFrameRate = 15, MaximumFrameRate = 15 }
            };
        }

        public void Start()
        {
            if (IsRunning) return;
            arret.Reset();
            VideoCapabilities mode = VideoResolution ?? VideoCapabilities[0];
            fil = new Thread(() => Filmer(mode)) { IsBackground = true };
            fil.Start();
        }

        public void SignalToStop()
        {
            arret.Set();
        }

        public void WaitForStop()
        {
            if (fil != null) fil.Join();
        }

        /// <summary>
        /// One frame per period of the mode's rate, a new bitmap each time, whose colour changes
        /// with every frame; it is disposed once the handlers have returned.
        /// </summary>
        private void Filmer(VideoCapabilities mode)
        {
            Stopwatch chrono = Stopwatch.StartNew();
            for (long n = 0; !arret.WaitOne(TimeSpan.FromMilliseconds(Math.Max(0, n * 1000.0 / mode.AverageFrameRate - chrono.ElapsedMilliseconds))); n++)
            {
                using (Bitmap image = new Bitmap(mode.FrameSize.Width, mode.FrameSize.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(image))
                        g.Clear(Color.FromArgb((int)(n * 8 % 256), (int)(n % 256), numero * 100 % 256));
                    try
                    {
                        NewFrame?.Invoke(this, new NewFrameEventArgs(image));
                    }
                    catch (Exception ex)
                    {
                        // A failing handler loses that frame; the device goes on.
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
        }
    }
}
