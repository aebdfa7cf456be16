/*
 * Builds up to two Webcam controls from the saved camera numbers and an activation bitmask, places
 * them in the grid, and combines their frames into one bitmap written to a VFW or FFmpeg recorder
 * while a recording runs. The constructor sets shared static settings and creates the recorder;
 * UserControl_Loaded creates the cameras on first load and restarts them later, and
 * UserControl_Unloaded stops them. Frame writing is driven only by the frame event of the camera
 * in the first display position; EnregistrementGeneralStartStop sizes the output and turns writing
 * on or off. Camera and property changes from each Webcam are saved to settings and raised again
 * by this control with the slot number added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using System.Drawing.Imaging;


using Microsoft.Win32;
using System.Threading;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace LandaRo
{
    /// <summary>
    /// Logique d'interaction pour WebcamGal.xaml
    /// </summary>
   
    public partial class WebcamGal : UserControl
    {
        /// <summary>
        /// Raised after a camera's property changes, with the data [display slot, chosen property
        /// index].
        /// </summary>
        public delegate void WebcamProprieteEventHandler(object sender, IntArrayEventArgs e);
        public event WebcamProprieteEventHandler WebcamProprieteEvent;

        /// <summary>
        /// Raised after a camera's device changes, with the data [display slot, chosen device
        /// number].
        /// </summary>
        public delegate void WebcamNumEventHandler(object sender, IntArrayEventArgs e);
        public event WebcamNumEventHandler WebcamNumEvent;

        /// <summary>
        /// Raised with the value 1 once the ready bits show every created camera ready.
        /// </summary>
        public delegate void ToutesWebcamReadyEventHandler(object sender, IntEventArgs e);
        public event ToutesWebcamReadyEventHandler ToutesWebcamReadyEvent;

        /// <summary>
        /// Raised with the whole activation mask after a camera's activation state is reported.
        /// </summary>
        public delegate void WebcamMasqueEventHandler(object sender, IntEventArgs e);
        public event WebcamMasqueEventHandler WebcamMasqueEvent;


        //organisation des images dans l'image du fichier video :
             // 0 = webcam les unes au dessous des autres
             // 1 = webcam les unes à coté des autres

        public List<Webcam> lalistwebcamobj = new List<Webcam>();

        /// <summary>
        /// Counts frames only when modeparametrage is 1, for the frame rate readout; a new
        /// recording resets it to 0.
        /// </summary>
        private int Nbimagesvideo ;
        private int organisationimages;
        private int modeparametrage;
        /// <summary>
        /// Static because the static MergeTwoImages reads it; each constructor call changes it for
        /// every instance: 0 stacks the frames vertically, any other value places them side by
        /// side.
        /// </summary>
        private static int organisationEnregistrement;
        private int framerate;

        /// <summary>
        /// tempsdernimage holds the time of the last 30-frame mark, and dureeentreimage the time
        /// taken by the last 30 frames.
        /// </summary>
        private DateTime tempsdernimage;

        private DateTime debut;

        private  TimeSpan dureeentreimage;

        private bool premimage = true;

        /// <summary>
        /// Static, so the constructor's values replace these for all instances and for cameras
        /// created afterwards.
        /// </summary>
        private static string recmode = "FFMPEG";
        private static int coefcodecffmpeg = (int)500000;
 

        //gestion des fichiers ffmpeg, files pour l'enregistrement

        public VideoCapture.Videocapture EnregistreurGal;

        /// <summary>
        /// Read from saved settings when the class is first used, then replaced by the constructor
        /// arguments and by ParaWebcamchange.
        /// </summary>
        private static int numwebcam0 = (int)Properties.Settings.Default["numwebcamdefault"];
        private static int numwebcam1 = (int)Properties.Settings.Default["numwebcamdefault1"];

        /// <summary>
        /// Index of the video capability chosen for each slot, passed to the Webcam constructor and
        /// used to size the recording.
        /// </summary>
        private static int numparawebcam0 = (int)Properties.Settings.Default["numparametrewebcam"];
        private static int numparawebcam1 = (int)Properties.Settings.Default["numparametrewebcam1"];

        /// <summary>
        /// Bit n set means slot n is active; for example 3 enables both slots, and 2 enables only
        /// slot 1.
        /// </summary>
        private int masqueactivation = (int)3; //webcam1 et webcam2 actives sur 0 et 1 sur une echelle de 0 à 3

        //masqueactivation un entier (32 bit) : chaque bit correspond à l'état d'activation ou non des webcams. 
        // si une webcam est désactivé le bit correspondant doit être rendu 
        //  désactivé (0), si il est actif le bit correspondant doit être activé (1). Pour connaître l'état d'une 
        // webcam donné, il faut faire une sélection binaire du bit et de son rang dépendant du numero de la webcam
        // camera1 --> rang 0 , camera2 --> rang 1

        byte webcamprete;
        //entier correspondant aux nombres de webcams prêtes. si une webcam est prête, il y aura une addition binaire
        //appliquée sur cet entier. totalement prête seroit celle avec 2 webcams (webcamprete=3)//

        private int modeenregistrement = 2;

        public Bitmap _bitmapCombine;

        /// <summary>
        /// Device number chosen for each slot, in slot order; it has one entry, or two when at
        /// least two cameras are found, and is passed to every Webcam.
        /// </summary>
        List<int> listNumIDwebcamutilisee = new List<int>();


        /// <summary>
        /// Latest frame written to the recorder; the setter releases the bitmap it replaces, so
        /// callers hand over ownership of each new bitmap.
        /// </summary>
        public Bitmap BitmapCombine
        {
            get { return _bitmapCombine; }
            set
            {
                // Each image set here is made or copied for one frame, so the one replaced is
                // released.
                if ((_bitmapCombine != null) & (_bitmapCombine != value)) _bitmapCombine.Dispose();
                _bitmapCombine = value;

            }


        }

        /// <summary>
        /// Only stores settings and creates the recorder; cameras are not created until the control
        /// is loaded.
        /// </summary>
        public WebcamGal(int _organisationimage, int _modeparametrage, string _recmode, int _coefcodecffmpeg, int _orgaenregistre, int _masqueactivation, int _numwebcam0, int _numwebcam1, int _numparawebcam0, int _numparawebcam1)
        {
            this.InitializeComponent();
            this.organisationimages = _organisationimage;
            this.modeparametrage = _modeparametrage;
            recmode = _recmode;
            coefcodecffmpeg = _coefcodecffmpeg;
            organisationEnregistrement = _orgaenregistre;

            numwebcam0 = _numwebcam0;
            numwebcam1 = _numwebcam1;

            numparawebcam0 = _numparawebcam0;
            numparawebcam1 = _numparawebcam1;
            masqueactivation = _masqueactivation;



            // The recorder type and codec factor are fixed here; later changes to the static
            // fields do not reach this recorder.
            EnregistreurGal = new VideoCapture.Videocapture(recmode, coefcodecffmpeg);

        }

        /// <summary>
        /// Raised from the camera ready handler; a null check prevents a call when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void RaiseToutesWebcamReadyEvent(int ArgumentDuEvent)
        {
            if (ToutesWebcamReadyEvent != null)
                ToutesWebcamReadyEvent(this, new IntEventArgs(ArgumentDuEvent));   // event being raised
        }

        //lorsque l'une des 2 webcam est prête , le byte webcamprête prend une valeur>0
        private void Lacapturevideo_ImageNouvEvent(object sender, VideoCapture.BitmapEventArgs e)
        {
          //  calcul frequence pour info :
            if (this.modeparametrage==1)
            {
                // Frame rate is measured over blocks of 30 frames rather than per frame, to smooth
                // the readout.
                this.Nbimagesvideo += 1;
                if ((this.Nbimagesvideo % 30) == 0)
                {
                    // The first 30-frame mark has no earlier mark to compare with, so it only
                    // records the time.
                    if (!premimage)
                    {
                        this.dureeentreimage = DateTime.Now - this.tempsdernimage;

                        // 30 frames in dureeentreimage milliseconds gives frames per second; for
                        // example 30 frames over 1500 ms gives 30000 / 1500 = 20.0 fps.
                        double freqactuelle = 30000 / this.dureeentreimage.TotalMilliseconds;

                        // The frame event does not run on the UI thread, so the label is updated
                        // through the dispatcher.
                        Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
                        {
                            this.freqvideolbl.Content = freqactuelle.ToString("N1") + " fps";
                        });

                    }
                    else
                    {
                        this.debut = DateTime.Now;
                        this.premimage = false;
                    }

                    this.tempsdernimage = DateTime.Now;

                }

            }

            // Frames are written only while the recorder flag is set, which
            // EnregistrementGeneralStartStop sets on start and clears on stop.
            if (EnregistreurGal.enregistrementvideoencours)
            {
                // With two cameras in the list, both are merged when both have a frame and are
                // active, otherwise the available one is written alone.
                if (lalistwebcamobj.Count > 1)
                {
                    if ((lalistwebcamobj[0].TempbitmapW != null) & (lalistwebcamobj[0].CamActive) &
                        (lalistwebcamobj[1].TempbitmapW != null) & (lalistwebcamobj[1].CamActive))
                    {
                        // The second camera replaces and releases its copy on its own thread, so it
                        // is read under that camera's lock.
                        lock (lalistwebcamobj[1]) BitmapCombine = MergeTwoImages(lalistwebcamobj[0].TempbitmapW, lalistwebcamobj[1].TempbitmapW, organisationEnregistrement);
                    }
                    else
                        {
                        // With one camera missing or inactive, a copy of the other camera's frame is
                        // written alone. If neither has a frame, BitmapCombine keeps its previous
                        // image and that image is written again.
                        if ((lalistwebcamobj[0].TempbitmapW == null) | (lalistwebcamobj[0].CamActive == false))
                           {
                                if ((lalistwebcamobj[1].CamActive) & (lalistwebcamobj[1].TempbitmapW != null))
                                   {
                                    lock (lalistwebcamobj[1]) BitmapCombine = (Bitmap)lalistwebcamobj[1].TempbitmapW.Clone();
                                  }
                        
                             }
                        else
                            {
                                if (lalistwebcamobj[0].CamActive)
                                  {
                                     BitmapCombine = (Bitmap)lalistwebcamobj[0].TempbitmapW.Clone();
                                  }
                             }
                            
                
                    }
                } 
                else
                  {
                     // With a single camera in the list, its frame is copied so the recorder gets
                     // a bitmap the camera does not replace.
                     BitmapCombine = (Bitmap)lalistwebcamobj[0].TempbitmapW.Clone();

                  }
               

           // The writer is chosen from the saved RecMode setting: "VFW" uses the VFW writer and
           // any other value uses the FFmpeg writer.
           if (Properties.Settings.Default.RecMode == "VFW")
                {
                    EnregistreurGal.Lenregistreurvideovfw.VFWriter.AddFrame(BitmapCombine);
                }
                else
                {

                    EnregistreurGal.Lenregistreurvideoffmpeg.writervideo.WriteVideoFrame(BitmapCombine);
                }

            }



        }

        /// <summary>
        /// The sender's display slot picks the settings entry; IntData[0] is the chosen property
        /// index and IntData[1] the requested activation state.
        /// </summary>
        private void Lawebcam_WebcamProprieteEvent(object sender, IntArrayEventArgs e)
        {
            Webcam lawebcamexp = sender as Webcam;
            switch (lawebcamexp.numWebcamPourAffichage)
            {
                case 0:
                    Properties.Settings.Default.numparametrewebcam = e.IntData[0];
                    break;
                case 1:
                    Properties.Settings.Default.numparametrewebcam1 = e.IntData[0];
                    break;
            }

            // Only 0 and 1 change the mask; for example with mask 3, disabling slot 1 gives 3 & ~2
            // = 1, and enabling it again gives 1 | 2 = 3.
            if (e.IntData[1] == 0)
                masqueactivation &= ~(1 << (lawebcamexp.numWebcamPourAffichage));


            if (e.IntData[1] == 1)
                masqueactivation |= (1 << (lawebcamexp.numWebcamPourAffichage));
           
            

            // Settings are saved before the events are raised, so handlers see the stored values.
            Properties.Settings.Default.Save();


            // The mask event is raised on every property change, even when the activation state
            // did not change.
            this.RaiseWebcamProprieteEvent(new int[]{ lawebcamexp.numWebcamPourAffichage, e.IntData[0] });
            // transmet le numero de la webcam et le numero de sa proprieté actuelle

            RaiseWebcamMasqueEvent(masqueactivation);
            // transmet l'état du masque activation des webcams




        }


        /// <summary>
        /// Updates the stored device and property for slot 0 or 1, and pushes them to the camera
        /// when that slot exists in the list.
        /// </summary>
        public void ParaWebcamchange(int ordreaffwebcam, int _numwebcam, int _numProprieteWebcam)
        {

            if (ordreaffwebcam == 0)
            {
                numwebcam0 = _numwebcam;
                numparawebcam0 = _numProprieteWebcam;
            }

            if (ordreaffwebcam == 1)
            {
                numwebcam1 = _numwebcam;
                numparawebcam1 = _numProprieteWebcam;
            }

            // Slots beyond the created cameras only change the stored values; a created camera
            // takes them on its next start.
            if (ordreaffwebcam < lalistwebcamobj.Count)
            {
                lalistwebcamobj[ordreaffwebcam].numwebcamchoisie = _numwebcam;
                lalistwebcamobj[ordreaffwebcam].numcapabilitychoisi = _numProprieteWebcam;
            }


        }

        /// <summary>
        /// The three raise methods below check for subscribers first so an unsubscribed event is
        /// not invoked.
        /// </summary>
        protected virtual void RaiseWebcamMasqueEvent(int ArgumentDuEvent)
        {
            if (WebcamMasqueEvent != null)
                WebcamMasqueEvent(this, new IntEventArgs(ArgumentDuEvent));   // event being raised
        }

        protected virtual void RaiseWebcamNumEvent(int[] ArgumentDuEvent)
        {
            if (WebcamNumEvent != null)
                WebcamNumEvent(this, new IntArrayEventArgs(ArgumentDuEvent));   // event being raised
        }

        protected virtual void RaiseWebcamProprieteEvent(int[] ArgumentDuEvent)
        {
            if (WebcamProprieteEvent != null)
                WebcamProprieteEvent(this, new IntArrayEventArgs(ArgumentDuEvent));   // event being raised
        }

        /// <summary>
        /// Stores the new device for the sender's slot in settings and in listNumIDwebcamutilisee,
        /// then gives every camera the updated list.
        /// </summary>
        private void Lawebcam_WebcamNumEvent(object sender, IntEventArgs e)
        {
            Webcam lawebcamexp = sender as Webcam;
            int leNUMWEB = lawebcamexp.numWebcamPourAffichage;

            switch (leNUMWEB)
            {
                case 0:
                    Properties.Settings.Default.numwebcamdefault = e.IntData;
                    listNumIDwebcamutilisee[0] = e.IntData;

                    break;
                case 1:
                    Properties.Settings.Default.numwebcamdefault1 = e.IntData;
                    listNumIDwebcamutilisee[1] = e.IntData;

                    break;
            }

            // Each camera gets the full list, so it can take into account the device chosen by the
            // other slot.
            foreach (Webcam lawebcamexp2 in lalistwebcamobj)
                lawebcamexp2.ActualiserListeWebcamSelect(listNumIDwebcamutilisee);

            Properties.Settings.Default.Save();
            // Raised as [display slot, new device number].
            this.RaiseWebcamNumEvent(new int[] { lawebcamexp.numWebcamPourAffichage, e.IntData });
            // transmet le numero d'affichage de la webcam et le numero de la webcam choisie






        }

        /// <summary>
        /// Returns a new bitmap the caller owns; the layout follows the static
        /// organisationEnregistrement, not the organisationimage argument.
        /// </summary>
        public static Bitmap MergeTwoImages(System.Drawing.Image firstImage, System.Drawing.Image secondImage, int organisationimage)
        {
            if (firstImage == null)
            {
                throw new ArgumentNullException("firstImage");
            }

            if (secondImage == null)
            {
                throw new ArgumentNullException("secondImage");
            }

            int outputImageWidth = 0;
            int outputImageHeight = 0;

            // Stacked: width is the wider image, height is the sum; for example 640x480 and
            // 320x240 give 640x720.
            if (organisationEnregistrement == 0)
                {
                    outputImageWidth = (firstImage.Width > secondImage.Width) ? firstImage.Width : secondImage.Width;
                    outputImageHeight = firstImage.Height + secondImage.Height;
                }
                else
                {
                    outputImageWidth = firstImage.Width + secondImage.Width;
                    outputImageHeight = (firstImage.Height > secondImage.Height) ? firstImage.Height : secondImage.Height;
                }
                



            

            // Side by side, the same images give 960x480; the output is 32-bit ARGB whatever the
            // source formats.
            Bitmap outputImage = new Bitmap(outputImageWidth, outputImageHeight, PixelFormat.Format32bppArgb);

            using (Graphics graphics = Graphics.FromImage(outputImage))
            {
                if (organisationEnregistrement == 0)
                {
                      // Each image is drawn at its own pixel size, so a smaller image is not
                      // stretched to fill the output.
                      graphics.DrawImage(firstImage, new Rectangle(new Point(), firstImage.Size),
                     new Rectangle(new Point(), firstImage.Size), GraphicsUnit.Pixel);
                       // Stacked, the second image starts just below the first; with a 480-pixel
                       // first image it is drawn at (0, 480).
                       graphics.DrawImage(secondImage, new Rectangle(new Point(0, firstImage.Height), secondImage
                       .Size), new Rectangle(new Point(), secondImage.Size), GraphicsUnit.Pixel);
                }
                else
                { 
                graphics.DrawImage(firstImage, new Rectangle(new Point(), firstImage.Size),
                new Rectangle(new Point(), firstImage.Size), GraphicsUnit.Pixel);
                // Side by side, the second image starts right of the first; with a 640-pixel first
                // image it is drawn at (640, 0).
                graphics.DrawImage(secondImage, new Rectangle(new Point(firstImage.Width, 0), secondImage
                .Size), new Rectangle(new Point(), secondImage.Size), GraphicsUnit.Pixel);
                }
            }

            return outputImage;


        }



        




        /// <summary>
        /// Toggles recording: it starts when not recording and a path is given, otherwise it stops
        /// the recorder.
        /// </summary>
        public void EnregistrementGeneralStartStop(string adressedufichier, bool Threadmode = true)
        {

            try
            {

                // A call with an empty path while not recording falls to the stop branch.
                if ((EnregistreurGal.enregistrementvideoencours == false) & (adressedufichier != ""))
                {

                    this.Nbimagesvideo = 0;
                    this.premimage = true;
      

                    int DimHVcapture = 0;

                    int DimWVcapture = 0;

                    // Starts high so the lowest average frame rate among the active cameras is
                    // kept; the output size cannot change once recording starts.
                    framerate = 1000;
                    //calcul de la taille de l'image, à savoir qu'on ne peut pas changer la taille del'image lors de l'enregistrement



                    foreach (Webcam lawebcam in lalistwebcamobj)
                    {
                        // Only active cameras with at least one capability count toward the size;
                        // numcapabilitychoisi must be a valid index into their list.
                        if ((lawebcam.CamActive == true) & (lawebcam.lacapturevideo.videoSource.VideoCapabilities.Count() > 0))
                        {

                            if (organisationEnregistrement == 0)
                            {

                                // Stacked, heights add and the widest width is kept; for example
                                // 640x480 at 30 fps and 320x240 at 15 fps give 640x720 at 15 fps.
                                DimHVcapture = DimHVcapture + ((lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Height);
                                if (((lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Width) > DimWVcapture)
                                {
                                    DimWVcapture = (lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Width;
                                }
                            }
                            else
                            {
                                // Side by side, widths add and the tallest height is kept; the
                                // same cameras give 960x480.
                                DimWVcapture = DimWVcapture + ((lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Width);
                                if (((lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Height) > DimHVcapture)
                                {
                                    DimHVcapture = (lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).FrameSize.Height;
                                }


                            }


                            if ((lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).AverageFrameRate < this.framerate)
                            {
                                this.framerate = (lawebcam.lacapturevideo.videoSource.VideoCapabilities[lawebcam.numcapabilitychoisi]).AverageFrameRate;
                            }


                        }

                    }
                 //fin calcul taille de l'image de l'enregistrement

                 




                    if (EnregistreurGal.typeenregistreur == "VFW")
                    {

                        // The recorder is opened with the computed size and frame rate before the
                        // writing flag is set, so no frame is written before the file exists.
                        EnregistreurGal.Lenregistreurvideovfw.enregistrervideo(DimWVcapture, DimHVcapture, this.framerate, adressedufichier);
                    }
                    else
                    {
                        EnregistreurGal.Lenregistreurvideoffmpeg.enregistrervideo(DimWVcapture, DimHVcapture, this.framerate, adressedufichier);
                    }


                    // modeenregistrement starts at 2, which meets this condition.
                    if (modeenregistrement >= 2)
                    {
                        EnregistreurGal.enregistrementvideoencours = true;
                    }
                   

                }
                else
                {
                    // The flag is cleared before the writer is stopped, so the frame handler stops
                    // adding frames first.
                    EnregistreurGal.enregistrementvideoencours = false;
                 

                    if (EnregistreurGal.typeenregistreur == "VFW")
                    {
                        EnregistreurGal.Lenregistreurvideovfw.arretenregistrvideo();


                    }
                    else
                    {
                        EnregistreurGal.Lenregistreurvideoffmpeg.arretenregistrvideo(Threadmode);
                    }

                }



            }

            catch (Exception ex)
            {
                // Failures are written to the console and passed on to the caller.
                Console.WriteLine(ex.ToString());
                throw;

            }




        }


        /// <summary>
        /// Pairs with UserControl_Loaded, which restarts the cameras if the control is loaded
        /// again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            arretwebcams();
        }


        public void arretwebcams()
        {
            foreach (Webcam lawebcam in lalistwebcamobj)
            {
                // Passing false with zeros stops each camera's preview; the device and capability
                // chosen are kept in the camera.
                lawebcam.demmararretprevisu(false, 0, 0, 0);
            }
        }

        /// <summary>
        /// Restarts each camera whose video source is stopped or absent, using the device and
        /// capability it already holds.
        /// </summary>
        public void relancerWebcams()
        {
            foreach (Webcam lawebcam in lalistwebcamobj)
            {
                // The null-conditional gives null when no video source exists, which the second
                // test covers.
                if ((lawebcam.lacapturevideo.videoSource?.IsRunning == false ) | (lawebcam.lacapturevideo.videoSource?.IsRunning == null))
                {
                    lawebcam.demmararretprevisu(true, lawebcam.numwebcamchoisie, lawebcam.numcapabilitychoisi, 0);
                }
                
            }
        }

        /// <summary>
        /// Creates the cameras only when the list is empty; any failure is written to the console
        /// and leaves whatever cameras were already added.
        /// </summary>
        public void creerlistewebcam()
        {
            try
            {

                if (lalistwebcamobj.Count == 0)
                {


                    // This recorder is used only to read the list of connected cameras.
                    VideoCapture.Videocapture test = new VideoCapture.Videocapture("0", 0);


                    List<string> listewebcams = test.getCamList();
                    int ordrenoediteur = -1;
            
                   
                    
                    // At most two slots are created; with fewer cameras found, the loop runs once
                    // or not at all.
                    int test2 = 2;

                    if (listewebcams.Count < 2)
                    {
                        test2 = listewebcams.Count;
                    }

                    // The second slot's device is added only when at least two cameras are found,
                    // so the list length matches the slots created.
                    listNumIDwebcamutilisee.Add(numwebcam0);
                    if (test2 == 2)
                        listNumIDwebcamutilisee.Add(numwebcam1);

                    for (int il = 0; il < test2; il++)
                    {

                        // Each slot waits 300 ms before its camera is created.
                        Thread.Sleep(300);
                         bool mecamactive = false;

                         // The slot's bit in masqueactivation decides whether the camera is
                         // active.
                         mecamactive = ((masqueactivation & (1 << il)) != 0);


                        // In mode 0 the display position counts only active cameras: with mask 2,
                        // slot 0 is skipped and slot 1 takes position 0. In mode 1 position equals
                        // the slot.
                        if (modeparametrage == 0) //0 = eud
                        {
                            if (mecamactive)
                            {
                                ordrenoediteur = ordrenoediteur + 1;
                            }
                        }
                        else
                        {
                            //EUD uniquement les webcams affichées comptent

                            ordrenoediteur = il;

                        }

                           // Mode 1 creates every slot, active or not, so its settings can be
                           // edited; mode 0 creates only active slots.
                           if ((mecamactive)|(modeparametrage==1))
                            {

                            Webcam lawebcam = null;

                            //ici il correspond à l'index de la webcam donc a l'index de l'image filmée à partir de webcam0
                            switch (il)
                            {
                                case 0:
                                    // The slot number given here becomes numWebcamPourAffichage,
                                    // which the handlers use to pick settings entries and mask
                                    // bits.
                                    lawebcam = new Webcam(numwebcam0, numparawebcam0, 0, recmode, coefcodecffmpeg, mecamactive, listNumIDwebcamutilisee);

                                    break;
                                case 1:
                                    lawebcam = new Webcam(numwebcam1, numparawebcam1, 1, recmode, coefcodecffmpeg, mecamactive, listNumIDwebcamutilisee);

                                    break;
                            }



                            lawebcam.WebcamNumEvent += new Webcam.WebcamNumEventHandler(this.Lawebcam_WebcamNumEvent);
                            lawebcam.WebcamProprieteEvent += new Webcam.WebcamProprieteEventHandler(this.Lawebcam_WebcamProprieteEvent);

                            // The parameter panel is shown only in mode 1.
                            if (modeparametrage==0)
                            {
                                lawebcam.ParameterExpander.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                lawebcam.ParameterExpander.Visibility = Visibility.Visible;
                            }
                            


                            lalistwebcamobj.Add(lawebcam);

                            // Every camera sets its own bit of webcamprete.
                            lawebcam.WebcamReadyEvent += new Webcam.WebcamReadyEventHandler(Lawebcam_WebcamReadyEvent);

                            // Only the camera placed first hooks the frame event, so a merged frame
                            // is written once per frame of that camera and never once per camera.
                            switch (ordrenoediteur)
                            {
                                case 0:

                                    //Affichage première webcam
                                    cam1grid.Children.Add(lawebcam);
                                    

                                        // Auto sizing on the second row and column lets the first
                                        // camera take the space while no second camera is shown.
                                        rowdef2.Height = new GridLength(1, GridUnitType.Auto);
                                        coldef2.Width = new GridLength(1, GridUnitType.Auto);

                                        lawebcam.lacapturevideo.ImageNouvEvent += new VideoCapture.Videocapture.ImageNouvHandler(Lacapturevideo_ImageNouvEvent);


                                break;
                                case 1:

                                    //AFFICHAGE SECONDE WEBCAM
                                    cam2grid.Children.Add(lawebcam);


                                    // organisationimages 0 puts the second camera below the first,
                                    // 1 puts it to the right; the matching row or column then
                                    // takes star size.
                                    switch (organisationimages)
                                    {
                                        case 0:
                                          Grid.SetRow(cam2grid, 1);
                                          Grid.SetColumn(cam2grid, 0);

                                            rowdef2.Height = new GridLength(50, GridUnitType.Star);
                                            coldef2.Width = new GridLength(1, GridUnitType.Auto);

                                            break;
                                        case 1:

                                            Grid.SetRow(cam2grid, 0);
                                            Grid.SetColumn(cam2grid, 1);

                                            rowdef2.Height = new GridLength(1, GridUnitType.Auto);
                                            coldef2.Width = new GridLength(50, GridUnitType.Star);

                                            break;
                                    
                                    }


                                break;
                       
                            }
               } 
                } //fin de parcours camera


                }
            }


            catch
            {
                // The error is only logged; no exception reaches the Loaded handler.
                Console.WriteLine("pb creationn list webcam");



            }
        }

        /// <summary>
        /// Each ready camera sets the bit of its slot, so a second ready event from the same camera
        /// does not change webcamprete.
        /// </summary>
        private void Lawebcam_WebcamReadyEvent(object sender, IntEventArgs e)
        {
            Webcam lawebcamexp = sender as Webcam;
            // Sets this camera's slot bit. A value of 3 means slots 0 and 1 are both ready; a lone
            // camera may be in slot 1 when camera 0 is off.
            webcamprete = (byte)(webcamprete | (1 << (byte)(lawebcamexp.numWebcamPourAffichage)));
            //une seule ou toutes les webcams sont prêtes, lancement de l'enregistrement si le mode est automatique 
            if ((webcamprete == 3) | ((lalistwebcamobj.Count == 1) & (webcamprete !=0)))
            {
                // Fires when both slot bits are set, or when a single camera exists and any bit is
                // set, which covers a lone camera in slot 1.
                RaiseToutesWebcamReadyEvent(1);
            }

        }

        /// <summary>
        /// The first load creates the cameras; later loads, after Unloaded stopped them, restart
        /// the existing ones.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (lalistwebcamobj.Count== 0)
            {
                creerlistewebcam();
            }
            else
                relancerWebcams();
        }
    }
}
