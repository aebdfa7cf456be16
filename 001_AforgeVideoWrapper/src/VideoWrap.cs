using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Video.FFMPEG;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
namespace AforgeVideoWrapper
{
    public class VideoWrap
    {
        FileVideoSource _videoSource;
        public FileVideoSource VideoSource
        {
            get { return _videoSource; }
            set { _videoSource = value; }
        }
        AsyncVideoSource _asyncVideoSource;

        public delegate void NouvImageEventHandler(object sender, NewImageEventArgs e);

        public AsyncVideoSource AsyncVideoSource
        {
            get { return _asyncVideoSource; }
            set { _asyncVideoSource = value; }
        }
        bool _lectureencours;

        public bool Lectureencours
        {
            get { return _lectureencours; }
            set { _lectureencours = value; }
        }
        public VideoFileReader readerglobal = new VideoFileReader();
        Timer letimer;
        // Held by the tick that is reading and publishing an image.
        private readonly object verroulecture = new object();
        private int intervalledimage = 1;
        private double derniereimagelue;
        public int numimageencours;
        public string AdresseDeLaVideoEnCours = "";
        public delegate void StopLectureEventHandler(object sender, IntEventArgs e);
        public event StopLectureEventHandler StopLectureEvent;
        public int freqdelavideo;
        public double tempsentre2imagesvideo = 0.04;
        public long nbimagestotaldevideo;

        //constructeur////////////////////////////////////////////////////////////////////////////
        public VideoWrap()
        {
            letimer = new Timer();
            // The timer must exist before this call, because pause stops it. This also raises
            // StopLectureEvent, although nothing can be subscribed to it yet.
            pause();
            Lectureencours = false;
            letimer.Interval = TimeSpan.FromMilliseconds(40).TotalMilliseconds;
            letimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }
        /////////////////////////////////////////////////////////////////////////////////////////////
        public event NouvImageEventHandler NouvImageEvent;
        //évènement qui est levé quand une timedEvent passe par là!!!////////////////////////////////
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // A tick that comes while the previous one is still reading or publishing is skipped,
            // so the reader and the counters are used by one tick at a time.
            if (!System.Threading.Monitor.TryEnter(verroulecture)) return;
            Bitmap lebitmaplu = null;
            try
            {

                if (readerglobal != null && readerglobal.IsOpen)
                    if ((numimageencours + intervalledimage) <= readerglobal.FrameCount)
                    {
                        // Reads forward until a whole step of intervalledimage frames has passed
                        // since the last published frame, disposing every skipped frame, so only
                        // the last one read gets published. For example, with intervalledimage 4
                        // and both counters at 10, frames 11 to 14 are read and frame 14 is
                        // published.
                        while (numimageencours - derniereimagelue < intervalledimage)
                        {
                            if (lebitmaplu != null) lebitmaplu.Dispose();
                            numimageencours++;
                            lebitmaplu = readerglobal.ReadVideoFrame();
                        }
                        if (lebitmaplu != null)
                        {
                            derniereimagelue = numimageencours;
                            // The handler receives a clone and owns it, because the frame read
                            // here is disposed right after the event returns.
                            RaiseNouvImageEvent((Bitmap)lebitmaplu.Clone(), numimageencours);

                            lebitmaplu.Dispose();
        

                        }
                        else
                        {
                            // A null frame ends playback the same way reaching the end of the file
                            // does.
                            this.pause();
                        }
                    }
                    else
                    {
                        this.pause();
                    }
            }
            catch
            {

            }
            finally
            {
                System.Threading.Monitor.Exit(verroulecture);
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////////////
        public void AtteindreFrame(int numframevise, bool raise_event = true)
        {
            Bitmap bitmaplu=null;
            if (numframevise >= 0)//si c bon, c'est que la vidéo est 'cool'
            {
                try
                {
                    // An empty address means no video was opened through ouvrirvideo, so the seek
                    // does nothing.
                    if (readerglobal != null && numframevise <= readerglobal.FrameCount && !(AdresseDeLaVideoEnCours == ""))
                    {

                        //on est 'avant' la frame visée, on doit donc juste dépiler la pile pour atteindre la frame cherchée.
                        if (numimageencours <= numframevise)
                        {
                            // The loop reads through the target frame and leaves numimageencours
                            // one past it. Starting from 0 with a target of 5, it reads six frames
                            // and ends at 6.
                            while (numimageencours <= numframevise)
                            {
                                if (bitmaplu != null) bitmaplu.Dispose();
                                numimageencours++;//on va à l'image suivante
                                derniereimagelue = numimageencours;
                                bitmaplu = readerglobal.ReadVideoFrame();


                            }

                            // With raise_event false, the reader is still advanced to the target
                            // frame, and the last frame read is disposed without being published.
                            if (raise_event == true)//si le raise event est à false, on se contente de lire jusqu'à la bonne image mais ne la publie pas.
                                if (bitmaplu != null)
                                {
                                    RaiseNouvImageEvent((Bitmap)bitmaplu.Clone(), numimageencours);
                                    bitmaplu.Dispose();
                                }
                            if (raise_event == false && bitmaplu != null) bitmaplu.Dispose();


                        }
                            else
                            {
                                //reopening readerglobal
                                readerglobal.Dispose();
                                readerglobal = new VideoFileReader();
                                readerglobal.Open(AdresseDeLaVideoEnCours);
                                numimageencours = 0;
                                while (numimageencours <= numframevise)
                                {
                                    if (bitmaplu != null) bitmaplu.Dispose();
                                    numimageencours++;//on va à l'image suivante
                                    derniereimagelue = numimageencours;
                                    bitmaplu = readerglobal.ReadVideoFrame();


                                }

                                if (raise_event == true)//si le raise event est à false, on se contente de lire jusqu'à la bonne image mais ne la publie pas.
                                if (bitmaplu != null)
                                {
                                    RaiseNouvImageEvent((Bitmap)bitmaplu.Clone(), numimageencours);
                                    bitmaplu.Dispose();
                                }
                                if (raise_event == false && bitmaplu != null) bitmaplu.Dispose();
                            }
                       
                        
                        
                    }
                
                }
                catch
                {

                }

            }

        }
        protected virtual void RaiseNouvImageEvent(Bitmap BitmapArgumentDuEvent, int NumimageArgumentDuEvent)
        {
            // Copy to a temporary variable to be thread-safe.
            NouvImageEventHandler handler = NouvImageEvent;
            if (handler != null)
                handler(this, new NewImageEventArgs(BitmapArgumentDuEvent, NumimageArgumentDuEvent));
        }
        protected virtual void RaiseFinLectureEvent(int NumimageArgumentDuEvent)
        {
            // Copy to a temporary variable to be thread-safe.
            StopLectureEventHandler stopevent = StopLectureEvent;
            if (stopevent != null)
                stopevent(this, new IntEventArgs(NumimageArgumentDuEvent));
        }
        public BitmapImage BitmapToBitmapimage(Bitmap lebitmap)
        {
            System.IO.MemoryStream st = new System.IO.MemoryStream();
            lebitmap.Save(st, System.Drawing.Imaging.ImageFormat.Png);
            // Rewinds the stream, because BitmapImage reads from the current position.
            st.Position = 0;
            BitmapImage bitmapimagelocal = new BitmapImage();
            bitmapimagelocal.BeginInit();
            bitmapimagelocal.StreamSource = st;
            bitmapimagelocal.EndInit();
            return bitmapimagelocal;

        }

        public ImageBrush BitmapToImagebrush(Bitmap lebitmap)
        {
            ImageBrush resultat = new ImageBrush();
            try
            {
                Bitmap bitmaplocal = lebitmap;
                MemoryStream ms = new MemoryStream();
                bitmaplocal.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                ms.Seek(0, SeekOrigin.Begin);
                BitmapImage lim = new BitmapImage();
                lim.BeginInit();
                lim.StreamSource = ms;
                lim.EndInit();
                // Freezing makes the image usable from threads other than the one that created it,
                // such as the timer thread.
                lim.Freeze();
                resultat = new ImageBrush(lim);
            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the stack trace to this line.
                throw ex;
            }

            return resultat;
        }
        public long NbFrameVideo(string adressedelavideo)
        {
            long resultat = 0;
            try
            {
                VideoFileReader lereaderlocal = new VideoFileReader();

                lereaderlocal.Open(adressedelavideo);
                resultat = lereaderlocal.FrameCount;
                lereaderlocal.Close();
                lereaderlocal.Dispose();
            }
            catch
            {

            }
            return resultat;
        }
        public int FreqVideo(string adressedelavideo)
        {
            int resultat = 0;
            try
            {
                VideoFileReader lereaderlocal = new VideoFileReader();

                lereaderlocal.Open(adressedelavideo);
                // Rounds the frame rate to the nearest multiple of ten. Halfway values round up.
                resultat = (int)Math.Round(lereaderlocal.FrameRate / 10, MidpointRounding.AwayFromZero) * 10;
                lereaderlocal.Close();
                lereaderlocal.Dispose();
            }
            catch
            {

            }
            return resultat;
        }

        public   void   ouvrirvideo(string   adressedelavideo)
        {
            try
            {
                // The address is stored before opening, and cleared again if Open throws, so that
                // seeks then do nothing.
                AdresseDeLaVideoEnCours = adressedelavideo;

                // The previous reader is released before the new file is opened, and the frame
                // counter starts again at 0.
                if (readerglobal != null) readerglobal.Dispose();

                readerglobal = new VideoFileReader();
                readerglobal.Open(adressedelavideo);
                numimageencours = 0;
                // The rate that lecture plays at, rounded as FreqVideo does, from the reader just
                // opened rather than by opening the file again.
                freqdelavideo = (int)Math.Round(readerglobal.FrameRate / 10, MidpointRounding.AwayFromZero) * 10;


            }
            catch
            {
                AdresseDeLaVideoEnCours = "";
            }
        }
        public void lecture(double vitessepourcent, int imagededepart=0)
        {
            if (readerglobal != null)
            {
                this.pause();
                // The start frame is reached without being published, so the first tick shows the
                // frame that follows it.
                this.AtteindreFrame(imagededepart, false);
                FilmaXVers30imagesec rapports = combinaisonimagefrequence(this.freqdelavideo, vitessepourcent);
                intervalledimage = rapports.intervalleimage;
                letimer.Interval = TimeSpan.FromMilliseconds(rapports.tempsentreimage).TotalMilliseconds;
                letimer.Start();
                Lectureencours = true;
            }
        }

        private FilmaXVers30imagesec combinaisonimagefrequence (int frequencevid,double vitesselect)
        {
            FilmaXVers30imagesec resultat = new FilmaXVers30imagesec();
            // Base of 30 images per second, or the video's own rate when it is lower.
            double sec = Math.Min(30, frequencevid);
            // Seconds between displayed images at that base, scaled by the speed percentage.
            // At 30 images per second and 100 this is about 0.0333 s, and at 50 about 0.0667 s.
            double tempsentre2imdb=(1/sec)*100/ vitesselect;
            // Integer division gives the number of frames advanced per tick. 60 gives 2, 30 and
            // rates below 30 give 1.
            resultat.intervalleimage = (int)(frequencevid / sec);
            // This uses the field freqdelavideo rather than the parameter. lecture passes that
            // same field, so the two values agree there.
            double temp= ((freqdelavideo%sec)/freqdelavideo);
            // Converted to whole milliseconds for the timer. At 60 images per second and speed
            // 100, temp is 0 and the interval is 33 ms.
            resultat.tempsentreimage = (int)((tempsentre2imdb-(temp*tempsentre2imdb))*1000);
            return resultat;
        }
        public void pause ()
        {
            letimer.Stop();
            Lectureencours = false;
            // Every pause raises StopLectureEvent with 0, including the automatic pause at the end
            // of the video, which comes from the timer thread.
            RaiseFinLectureEvent(0);
            
        }
        public void stop()
        {
            this.pause();
            //retour à la première image, publiée pour que l'appelant affiche le début de la vidéo
            this.AtteindreFrame(0);
        }
        private  static Bitmap sousdefbitmap(Bitmap  lebitmap1)
        {
            //on échantillonne l'image pour abaisser la définition: on choppe une image par carré de réduction
            int x, y, alpha, beta;
            double divrectangle = 2;
            // Halves both dimensions. Odd sizes are truncated, so a width of 101 becomes 50.
            Bitmap bitmap2 = new Bitmap( (int)(lebitmap1.Width / divrectangle), (int)(lebitmap1.Height / divrectangle));
            double u, v, u0, v0, x0, y0;
            //rapport d'abaissement
            u = lebitmap1.Width / bitmap2.Width;
            v = lebitmap1.Height / bitmap2.Height;
            u0 = 0;
            v0 = 0;

            for (x = 0; x < bitmap2.Width; x++)
                for (y = 0; y < bitmap2.Height; y++)
                {
                    x0 = (int)(x * u + u0);
                    y0 = (int)(y * v + v0);
                    System.Drawing.Color currentColor  = lebitmap1.GetPixel((int)x0, (int)y0);
                    bitmap2.SetPixel(x, y, currentColor);

                }
            // The source bitmap is disposed here, so callers must not use it after this call.
            lebitmap1.Dispose();
            return bitmap2;
        }
        public static List<MemoryStream> FractionnerVideoStream(string adressedelavideo, int offset, long length, bool resize)
        {
            List<MemoryStream> listebitmap = new List<MemoryStream>();
            try
            {
                VideoFileReader lereaderlocal = new VideoFileReader();
                lereaderlocal.Open(adressedelavideo);
                System.Windows.Media.ImageBrush viseur = new System.Windows.Media.ImageBrush();
                long nblocalimagevid = lereaderlocal.FrameCount;

                // offset plus length may reach FrameCount, the range then ending at the last frame.
                // Otherwise the result is an empty list.
                if (offset + length <= nblocalimagevid)
                {
                    for (int i = 0; i < offset; i++)
                    {
                        // Frames before offset are decoded only to advance the reader, and are
                        // discarded at once.
                        lereaderlocal.ReadVideoFrame().Dispose();
                    }
                    for (int i = 0; i < length; i++)
                    {
                        Bitmap lebitmap = lereaderlocal.ReadVideoFrame();
                        MemoryStream lemommory = new MemoryStream();
                        ImageCodecInfo[] codecInfos = ImageCodecInfo.GetImageEncoders();
                        EncoderParameters parameters = new EncoderParameters(1);
                        long quality = 40;
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                        // The encoder is picked by its position in the installed encoder list,
                        // with quality 40.
                        lebitmap.Save(lemommory, codecInfos[1], parameters);
                        // After Save, each stream is positioned at its end, so callers must rewind
                        // it before reading.
                        listebitmap.Add(lemommory);


                        lebitmap.Dispose();
                    }

                }
                if (lereaderlocal.IsOpen) lereaderlocal.Close();
                lereaderlocal.Dispose();
            }
            catch
            {
            }


            return listebitmap;
        }
        public static List<Bitmap> FractionnerVideo(string adressedelavideo,int offset,long length, bool resize)
        {
            List<Bitmap> listebitmap = new List<Bitmap>();
            try
            {
                VideoFileReader lereaderlocal = new VideoFileReader();
                lereaderlocal.Open(adressedelavideo);
                System.Windows.Media.ImageBrush viseur = new System.Windows.Media.ImageBrush();
                long nblocalimagevid = lereaderlocal.FrameCount;
                

                if (offset + length <= nblocalimagevid)
                {
                    Bitmap lebitmap = null;
                    for (int i = 0; i < offset; i++)
                    {
                        lebitmap = lereaderlocal.ReadVideoFrame();
                        lebitmap.Dispose();
                    }
                    for (int i = 0; i < length; i++)
                    {
                        lebitmap = lereaderlocal.ReadVideoFrame();

                        if(resize)
                        { listebitmap.Add(sousdefbitmap(lebitmap)); }
                        else { listebitmap.Add(lebitmap); }
                    }

                }
                if (lereaderlocal.IsOpen) lereaderlocal.Close();
                lereaderlocal.Dispose();
            }
            catch
            {
            }


            return listebitmap;
        }

    }

    //Définition d'un EventArgs qui passera l'image lorsqu'il sera levé.
    public class NewImageEventArgs
    {
        public NewImageEventArgs(Bitmap s,int numimage_)
        {
            Limage = s;
            numimage = numimage_;
        }

        public Bitmap Limage { get; private set; } // readonly
        public int numimage { get; private set; }
    }


    public class IntEventArgs
    {
        public IntEventArgs( int numimage_)
        {
            numimage = numimage_;
        }

        public int numimage { get; private set; }
    }
    public class FilmaXVers30imagesec
    {
        public int intervalleimage = 4;//récup 1 image sur 4
        public int tempsentreimage = 40;//40 ms sont censés s'écouler entre 2 images, c'est cadencé par le timer.
    }
}
