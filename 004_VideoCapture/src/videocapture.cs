/*
 * Lists DirectShow video cameras, runs one as a live source and hands each frame to listeners
 * through ImageNouvEvent, optionally writing the same frames to an AVI file through SaveVideo_vfw
 * or SaveVideo_ffmpeg. getCamList must run first, since it fills the device collection and
 * DeviceExist that Startpreview and listerproprietewebcam rely on. Startpreview opens the writer
 * and may set enregistrementvideoencours, which the frame handler reads on each frame; StopPreview
 * and Stoprecord clear it before closing the writer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AForge.Video.DirectShow;
using AForge.Video;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;



namespace VideoCapture
{


    public class Videocapture
    {
        /// <summary>
        /// Static, so the coefficient from the latest constructor is shared by every instance.
        /// </summary>
        private static int coeffmpeg = 5000;
        public SaveVideo_ffmpeg Lenregistreurvideoffmpeg;


        private FilterInfoCollection videoDevices;


        /// <summary>
        /// Folder for FFmpeg recordings under the user's roaming application data; the constructor
        /// creates it.
        /// </summary>
        public static String DossierdelavideoTemp = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Peldera" + Path.DirectorySeparatorChar + "video";



        private Bitmap _tempbitmap;

        public event ImageNouvHandler ImageNouvEvent;



        public delegate void ImageNouvHandler(object sender, BitmapEventArgs e);

        public SaveVideo_vfw Lenregistreurvideovfw = new SaveVideo_vfw();

        public bool enregistrementvideoencours = false;




        private bool DeviceExist = false;
        public VideoCaptureDevice videoSource = null;

        /// <summary>
        /// Any value other than "VFW" selects the FFmpeg writer in every branch below.
        /// </summary>
        public string typeenregistreur = "VFW";


        public Videocapture( string letypeenr, int coefencffmpeg)
        {
            if (letypeenr != "VFW") this.typeenregistreur = letypeenr; 
            coeffmpeg = coefencffmpeg;
            Lenregistreurvideoffmpeg = new SaveVideo_ffmpeg(coeffmpeg);
            // The FFmpeg recordings go to this folder, which may not exist yet.
            Directory.CreateDirectory(DossierdelavideoTemp);

        }



        /// <summary>
        /// Listage des caméra vidéos dispo pour remplir le combox
        /// </summary>
        public List<string> getCamList()
        {
            var res = new List<string>();
            try
            {
                videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                res.Clear();
                // An empty collection is turned into ApplicationException so the catch marks no
                // device; the returned list is then empty.
                if (videoDevices.Count == 0) throw new ApplicationException();
                DeviceExist = true;
                foreach (FilterInfo device in videoDevices)
                {
                    res.Add(device.Name);
                }

                res.RemoveAll(delegate (string s) { return s == ""; });


            }
            catch (ApplicationException)
            {
                DeviceExist = false;
            }

            return res;
        }

        /// <summary>
        /// camselect indexes videoDevices and proprietewebcam indexes the camera's
        /// VideoCapabilities, in the order listerproprietewebcam lists them. enregistrer 0 only
        /// previews, 1 opens a writer without writing frames, and 2 or more also starts writing
        /// frames.
        /// </summary>
        public void Startpreview(int camselect, int proprietewebcam, int enregistrer=0)
        {
            // Nothing happens unless getCamList found a device and camselect is not negative.
            if (DeviceExist & camselect >= 0)
            {
                // The running source is stopped before the new one takes its place.
                CloseVideoSource();

                videoSource = new VideoCaptureDevice(videoDevices[camselect].MonikerString);
                videoSource.VideoResolution = videoSource.VideoCapabilities[proprietewebcam];

                videoSource.NewFrame += new NewFrameEventHandler(VideoSource_NewFrame);

                if (enregistrer >0)
                {
                    // The VFW writer gets a tag that it turns into videotest plus the tag in My
                    // Videos, while the FFmpeg writer gets a full path; for camera 0 that is
                    // webcam0.avi in DossierdelavideoTemp.
                    if (typeenregistreur=="VFW")
                             Lenregistreurvideovfw.enregistrervideo(videoSource.VideoCapabilities[proprietewebcam].FrameSize.Width, videoSource.VideoCapabilities[proprietewebcam].FrameSize.Height, videoSource.VideoCapabilities[proprietewebcam].AverageFrameRate, "webcam" + camselect);
                    else
                            Lenregistreurvideoffmpeg.enregistrervideo(videoSource.VideoCapabilities[proprietewebcam].FrameSize.Width, videoSource.VideoCapabilities[proprietewebcam].FrameSize.Height, videoSource.VideoCapabilities[proprietewebcam].AverageFrameRate, Path.Combine(DossierdelavideoTemp, "webcam" + camselect + ".avi"));

                    if (enregistrer > 1) enregistrementvideoencours = true;
                }


                nbimageslues = 0;
                videoSource.Start();

            }


        }



        public void StopPreview()
        {
            if (videoSource != null)
                if (videoSource.IsRunning)
                {
                    CloseVideoSource();

                    // The writer is closed here only when frames were being written to it.
                    if (enregistrementvideoencours)
                    {
                        // Cleared as Stoprecord does, so a later preview writes nothing.
                        enregistrementvideoencours = false;
                        if (typeenregistreur == "VFW")
                            Lenregistreurvideovfw.arretenregistrvideo();
                        else
                            Lenregistreurvideoffmpeg.arretenregistrvideo();
                    }
                }
        }

        /// <summary>
        /// Stops writing frames and closes the writer while the camera keeps previewing; does
        /// nothing without a source or without a recording under way.
        /// </summary>
        public void Stoprecord()
        {
            if (videoSource != null)
            {
                if (enregistrementvideoencours)
                {
                    enregistrementvideoencours = false;
                    if (typeenregistreur == "VFW")
                        Lenregistreurvideovfw.arretenregistrvideo();
                    else
                        Lenregistreurvideoffmpeg.arretenregistrvideo();
                }
            }

        }


        /// <summary>
        /// Runs for each frame the source delivers, on the source's own thread. The frame is cloned
        /// into Tempbitmap so the copy outlives the event; that copy goes to the open writer when
        /// recording, then to ImageNouvEvent listeners.
        /// </summary>
        private  void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            


            fluxencours = true;
            Tempbitmap = (Bitmap)eventArgs.Frame.Clone();
            nbimageslues ++;
                if (enregistrementvideoencours)
            {


                if (typeenregistreur == "VFW")
                    Lenregistreurvideovfw.VFWriter.AddFrame(Tempbitmap);
                else
                    Lenregistreurvideoffmpeg.writervideo.WriteVideoFrame(Tempbitmap);
            }

            RaiseNouvImage(Tempbitmap);
        }

        /// <summary>
        /// Set on the first frame and not reset in this class; nbimageslues counts frames since the
        /// last Startpreview.
        /// </summary>
        public bool fluxencours = false;
        public int nbimageslues = 0;
        public Bitmap Tempbitmap
        {
            get { return _tempbitmap; }
            set
            {
                _tempbitmap = value;
            }

        }




        /// <summary>
        /// Re-encodes the bitmap as JPEG into a memory stream and loads a WPF BitmapImage from it;
        /// the stream is not disposed here.
        /// </summary>
        public BitmapImage BitmapToBitmapimage(System.Drawing.Bitmap lebitmap)
        {
            MemoryStream ms = new MemoryStream();
            lebitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            ms.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();

            return bitmapImage;
        }

        public ImageBrush BitmapToImagebrush(Bitmap lebitmap)
        {
            ImageBrush ibrush = new ImageBrush();

            try
            {
                System.Drawing.Image finalImage = lebitmap;

                MemoryStream memoryStream = new MemoryStream();
                // BMP keeps the pixels lossless, unlike the JPEG path above; the stream is rewound
                // so decoding starts at the first byte.
                finalImage.Save(memoryStream, ImageFormat.Bmp);
                memoryStream.Seek(0, SeekOrigin.Begin);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                // Frozen so the image and brush can be used from a thread other than the one that
                // built them.
                bitmapImage.Freeze();
                ibrush = new ImageBrush(bitmapImage);
            }
            catch (Exception e)
            {
                throw e;
            }
            return ibrush;
        }

        protected virtual void RaiseNouvImage(Bitmap ArgumentDuEvent)
        {
            // The handler is copied to a local so a listener leaving between the null check and
            // the call cannot cause a null call.
            ImageNouvHandler handler = ImageNouvEvent;
            if (handler != null)
            {
                handler(this, new BitmapEventArgs(ArgumentDuEvent));
            }
        }

        /// <summary>
        /// Blocks until the capture thread ends, then drops the reference so Startpreview builds a
        /// new device; exceptions while stopping are swallowed. A source that is not running is
        /// kept as it is.
        /// </summary>
        public void CloseVideoSource()
        {
            try
            {
                if (videoSource != null)
                    if (videoSource.IsRunning)
                    {
                        videoSource?.SignalToStop();
                        videoSource?.WaitForStop();
                        videoSource = null;


                    }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the device only to read its capabilities; each entry is frame size and maximum
        /// frame rate, in the order proprietewebcam indexes. Needs getCamList to have run.
        /// </summary>
        public List<string> listerproprietewebcam(int numwebcam)
        {

            var res = new List<string>();

            VideoCaptureDevice videoSource = new VideoCaptureDevice(videoDevices[numwebcam].MonikerString);

            foreach (VideoCapabilities vc in videoSource.VideoCapabilities)
            {
                res.Add(vc.FrameSize.ToString() + " " + vc.MaximumFrameRate);
            }
            return res;
        }

    }

    /// <summary>
    /// Carries the cloned frame to ImageNouvEvent listeners; the same Bitmap also stays in
    /// Tempbitmap.
    /// </summary>
    public class BitmapEventArgs
    {
        public BitmapEventArgs(Bitmap s)
        {
            this.lebitmap = s;
        }

        public Bitmap lebitmap { get; private set; }
                                                     

    }



}
