/*
 * A WPF control that shows one camera's live frames and lets the user choose a device and one of
 * its capture formats, and start or stop preview and recording. The constructor creates a
 * Videocapture, subscribes to its new-frame event and fills the device list, leaving out devices
 * other controls use. Each frame is cloned into TempbitmapW under a lock, sent to the UI thread
 * for display, and raises the ready event once per preview start. Apply raises the format/active
 * event and then the device event, and restarts the preview. Loaded and Unloaded attach and detach
 * the list handlers and the frame subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Generic;
using VideoCapture;
using System.Drawing;
using LandaRo.Properties;

namespace LandaRo
{
    public partial class Webcam : UserControl
    {
        /// <summary>
        /// Pairs a device's index in getCamList with its name; positions in listewebcamnomnum match
        /// listwebcamlstbx items, so a list index maps back to a device index even when some
        /// devices are left out.
        /// </summary>
        private class webcamNomNumero
        {
            public int numWebcam;
            public string nomWebcam = "";
        }

        public delegate void WebcamNumEventHandler(object sender, IntEventArgs e);
        public delegate void WebcamProprieteEventHandler(object sender, IntArrayEventArgs e);
        public delegate void WebcamReadyEventHandler(object sender, IntEventArgs e);

        /// <summary>
        /// Index into the capture's device list; ActualiserListeWebcamSelect resets it to 0 when it
        /// is out of range.
        /// </summary>
        public int numwebcamchoisie;
        /// <summary>
        /// Index into the chosen device's format list, used both for listerproprietewebcam entries
        /// and VideoCapabilities; it is clamped to 0 when negative or past the end.
        /// </summary>
        public int numcapabilitychoisi;
        public int numWebcamPourAffichage;
        public Videocapture lacapturevideo;
        /// <summary>
        /// Device indices used by other controls; they are left out of this control's list, except
        /// numwebcamchoisie itself.
        /// </summary>
        public List<int> listnumidwebcamutilisees;
        /// <summary>
        /// Cleared on every preview start and set by the first frame after it, so WebcamReadyEvent
        /// fires once per start.
        /// </summary>
        public bool webcamencoursenvoi;
        private List<webcamNomNumero> listewebcamnomnum = new List<webcamNomNumero>();
        /// <summary>
        /// Static, so each Webcam constructor overwrites recMode and coefffmpeg for all instances;
        /// the last-built control's values are the ones shared.
        /// </summary>
        public static string recMode = LandaRo.Properties.Settings.Default.RecMode;
        public static int coefffmpeg = 50000;
        /// <summary>
        /// Only drives the overlay image and the flag sent with WebcamProprieteEvent; it does not
        /// stop the preview in this class.
        /// </summary>
        private bool _camActive = true;
        /// <summary>
        /// Set by Unloaded, which takes this control off the capture's frames; Loaded puts it back.
        /// </summary>
        private bool imagesdesabonnees = false;

        public bool CamActive
        {
            get { return _camActive; }
            set { _camActive = value; }
        }

        public event WebcamProprieteEventHandler WebcamProprieteEvent;
        public event WebcamNumEventHandler WebcamNumEvent;
        public event WebcamReadyEventHandler WebcamReadyEvent;

        public Webcam(int _numwebcam, int _numcapabilitychoisi, int _numWebcamPourAffichage, string _recmode, int _coefffmpeg, bool _estactive, List<int> _listNumIDwebcamutilisees)
        {
            numwebcamchoisie = _numwebcam;
            numcapabilitychoisi = _numcapabilitychoisi;
            numWebcamPourAffichage = _numWebcamPourAffichage;
            recMode = _recmode;
            coefffmpeg = _coefffmpeg;
            CamActive = _estactive;
            listnumidwebcamutilisees = _listNumIDwebcamutilisees;

            // Must run before ActualiserListeWebcamSelect, which reads and fills the list boxes.
            InitializeComponent();

            // Created before the list refresh, which calls getCamList on it and may start a
            // preview.
            lacapturevideo = new Videocapture(recMode, coefffmpeg);
            lacapturevideo.ImageNouvEvent += Lacapturevideo_ImageNouvEvent;
            ActualiserListeWebcamSelect(listnumidwebcamutilisees);
        }

        private void choixcambut_Click(object sender, RoutedEventArgs e)
        {
            demmararretprevisu(false, 0, 0, 0);
            demmararretprevisu(true, numwebcamchoisie, numcapabilitychoisi, 0);
        }

        /// <summary>
        /// enregistrer is 0 for plain preview and 2 from recordvid. Any exception is swallowed, so
        /// a failed start leaves no preview and reports nothing.
        /// </summary>
        public void demmararretprevisu(bool debut, int numappareil, int proprietewebcam, int enregistrer = 0)
        {
            // Called from the UI thread and from the resolution list's worker threads, so one start
            // or stop runs at a time.
            lock (lacapturevideo)
            {
                try
                {
                    if (debut)
                    {
                        webcamencoursenvoi = false;
                        lacapturevideo.Startpreview(numappareil, proprietewebcam, enregistrer);
                    }
                    else
                    {
                        lacapturevideo.StopPreview();
                    }
                }
                catch { }
            }

        }

        private void Lacapturevideo_ImageNouvEvent(object sender, BitmapEventArgs e)
        {
            // A copy of the current frame is taken so TempbitmapW is a separate object from the
            // capture's bitmap. The copy it replaces is released, under the lock that WebcamGal
            // holds when it reads this camera's copy from another camera's thread.
            lock (this)
            {
                // The previous copy is disposed before being replaced, so only one clone is held
                // at a time.
                if (TempbitmapW != null) TempbitmapW.Dispose();
                TempbitmapW = (System.Drawing.Bitmap)lacapturevideo.Tempbitmap.Clone();
            }

            if (System.Windows.Application.Current != null)
            {
                // Lebitmapimage sets cadreimagewebcam.Source, which only the UI thread may touch.
                // The bitmap is cloned again when the dispatched action runs, so the displayed
                // frame can be newer than the one stored in TempbitmapW; the using block disposes
                // that second clone after conversion.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new System.Threading.ThreadStart(() =>
                    {
                        using (System.Drawing.Bitmap copie = (System.Drawing.Bitmap)lacapturevideo.Tempbitmap.Clone())
                            Lebitmapimage = lacapturevideo.BitmapToBitmapimage(copie);
                    }));
            }
            if (!webcamencoursenvoi)
            {
                webcamencoursenvoi = true;
                // Raised on the thread that delivered the frame, not on the UI thread.
                RaiseWebcamReadyEvent(1);
            }
        }

        public System.Drawing.Bitmap _tempbitmapW;
        public System.Drawing.Bitmap TempbitmapW
        {
            get
            {
                return _tempbitmapW;
            }
            set
            {
                _tempbitmapW = value;
            }
        }

        /// <summary>
        /// Fills the format list for the selected device. Example: numcapabilitychoisi is 5 but the
        /// device lists 3 formats, so it becomes 0. Setting SelectedIndex triggers
        /// listparamlstbx_SelectionChanged when it is attached, which restarts the preview.
        /// </summary>
        private void actualiserpropcam()
        {
            if (listwebcamlstbx.SelectedIndex >= 0)
            {
                List<string> listeproprietes = new List<string>();
                listeproprietes = lacapturevideo.listerproprietewebcam(listewebcamnomnum[listwebcamlstbx.SelectedIndex].numWebcam);
                listparamlstbx.Items.Clear();
                foreach (string leparam in listeproprietes)
                {
                    listparamlstbx.Items.Add(leparam);
                }
                if (numcapabilitychoisi > (listeproprietes.Count - 1) | numcapabilitychoisi < 0)
                {
                    numcapabilitychoisi = 0;
                }
                listparamlstbx.SelectedIndex = numcapabilitychoisi;
            }
        }

        private void listwebcamlstbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            actualiserpropcam();
        }

        /// <summary>
        /// Example: 3 devices, used list {0, 2}, numwebcamchoisie 2. Device 0 is left out because
        /// another control uses it; device 2 is kept because it is this control's own. The list
        /// holds devices 1 and 2 and item 1 is selected.
        /// </summary>
        public void ActualiserListeWebcamSelect(List<int> _listNumIDwebcamutilisees)
        {
            listnumidwebcamutilisees = _listNumIDwebcamutilisees;
            listewebcamnomnum = new List<webcamNomNumero>();
            List<string> WebcamVidListe = new List<string>();
            WebcamVidListe = lacapturevideo.getCamList();
            // Read before Clear, which resets the selection to -1; the preview restarts only when
            // the final selection differs from this earlier value.
            int avant = listwebcamlstbx.SelectedIndex;
            listwebcamlstbx.Items.Clear();
            for (int i = 0; i < WebcamVidListe.Count; i++)
            {
                bool ecarter = false;
                foreach (int e in listnumidwebcamutilisees)
                {
                    if (e == i & i != numwebcamchoisie)
                    {
                        ecarter = true;
                        break;
                    }
                }
                if (ecarter == false)
                {
                    listewebcamnomnum.Add(new webcamNomNumero { nomWebcam = WebcamVidListe[i], numWebcam = i });
                    listwebcamlstbx.Items.Add(WebcamVidListe[i]);
                }
            }

            if (WebcamVidListe.Count > 0)
            {
                if (numwebcamchoisie > (WebcamVidListe.Count - 1) | numwebcamchoisie < 0)
                {
                    numwebcamchoisie = 0;
                }

                // Finds the list position of the chosen device; if it was left out, the selection
                // stays -1.
                for (int i = 0; i < listewebcamnomnum.Count; i++)
                {
                    if (listewebcamnomnum[i].numWebcam == numwebcamchoisie)
                    {
                        listwebcamlstbx.SelectedIndex = i;
                        break;
                    }
                }

                if (avant != listwebcamlstbx.SelectedIndex)
                {
                    actualiserpropcam();
                    demmararretprevisu(true, numwebcamchoisie, numcapabilitychoisi, 0);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached here rather than in XAML, so selections made while the constructor runs
            // ActualiserListeWebcamSelect do not trigger these handlers.
            listwebcamlstbx.SelectionChanged += new SelectionChangedEventHandler(listwebcamlstbx_SelectionChanged);
            listparamlstbx.SelectionChanged += new SelectionChangedEventHandler(listparamlstbx_SelectionChanged);
            // After an Unloaded the frames reach this control again; WebcamGal restarts the preview.
            if (imagesdesabonnees)
            {
                lacapturevideo.ImageNouvEvent += Lacapturevideo_ImageNouvEvent;
                imagesdesabonnees = false;
            }
            // Syncs the checkbox and overlay with the CamActive value given to the constructor.
            camactivechkbox.IsChecked = CamActive;
            camactivesignale();
        }

        private void listparamlstbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) falls back to the first format.
            numcapabilitychoisi = listparamlstbx.SelectedIndex;
            if (numcapabilitychoisi < 0)
            {
                numcapabilitychoisi = 0;
            }
            // Runs on a worker thread so the UI does not wait for the device; the lock in
            // demmararretprevisu keeps the stop and the start from interleaving with other calls.
            new System.Threading.Thread(() =>
            {
                demmararretprevisu(false, numwebcamchoisie, 0, 0);
                demmararretprevisu(true, numwebcamchoisie, numcapabilitychoisi, 0);
            }).Start();
        }

        private BitmapImage _lebitmapimage = new BitmapImage();
        /// <summary>
        /// The setter must run on the UI thread, because it sets the image control's source.
        /// </summary>
        public BitmapImage Lebitmapimage
        {
            get
            {
                return _lebitmapimage;
            }
            set
            {
                _lebitmapimage = value;
                cadreimagewebcam.Source = Lebitmapimage;
            }
        }

        private void recordvid_Click(object sender, RoutedEventArgs e)
        {
            demmararretprevisu(false, 0, 0, 0);
            // Restarts with recording mode 2 and the current device and format.
            demmararretprevisu(true, numwebcamchoisie, numcapabilitychoisi, 2);
        }

        private void stopprevbut_Click(object sender, RoutedEventArgs e)
        {
            demmararretprevisu(false, 0, 0, 0);
        }

        private void stopsavebut_Click(object sender, RoutedEventArgs e)
        {
            lacapturevideo.Stoprecord();
        }

        /// <summary>
        /// Records with the width, height and average frame rate of the current format. The VFW
        /// recorder gets only a base name; the other recorder gets a path in DossierdelavideoTemp,
        /// for example webcam1.avi for device 1.
        /// </summary>
        private void reconlybut_Click(object sender, RoutedEventArgs e)
        {
            if ((lacapturevideo.videoSource != null))
            {
                if (lacapturevideo.typeenregistreur == "VFW")
                {
                    lacapturevideo.Lenregistreurvideovfw.enregistrervideo(lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].FrameSize.Width, lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].FrameSize.Height, lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].AverageFrameRate, "webcam" + numwebcamchoisie.ToString());
                }
                else
                {
                    lacapturevideo.Lenregistreurvideoffmpeg.enregistrervideo(lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].FrameSize.Width, lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].FrameSize.Height, lacapturevideo.videoSource.VideoCapabilities[numcapabilitychoisi].AverageFrameRate, System.IO.Path.Combine(Videocapture.DossierdelavideoTemp, "webcam" + numwebcamchoisie.ToString() + ".avi"));
                }
                lacapturevideo.enregistrementvideoencours = true;
            }
        }

        /// <summary>
        /// Each event is raised synchronously on the caller's thread and is skipped when no handler
        /// is attached.
        /// </summary>
        protected virtual void RaiseWebcamNumEvent(int ArgumentDuEvent)
        {
            if (WebcamNumEvent != null)
            {
                WebcamNumEvent(this, new IntEventArgs(ArgumentDuEvent));
            }
        }

        protected virtual void RaiseWebcamProprieteEvent(int[] ArgumentDuEvent)
        {
            if (WebcamProprieteEvent != null)
            {
                WebcamProprieteEvent(this, new IntArrayEventArgs(ArgumentDuEvent));
            }
        }

        protected virtual void RaiseWebcamReadyEvent(int ArgumentDuEvent)
        {
            if (WebcamReadyEvent != null)
            {
                WebcamReadyEvent(this, new IntEventArgs(ArgumentDuEvent));
            }
        }

        private void camactivechkbox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is never null here, because the checkbox is set from a bool in Loaded and
            // toggled by clicks.
            CamActive = camactivechkbox.IsChecked.Value;
            camactivesignale();
        }

        private void camactivesignale()
        {
            if (CamActive == true)
            {
                desactivationimage.Visibility = Visibility.Hidden;
            }
            else
            {
                desactivationimage.Visibility = Visibility.Visible;
            }
        }

        private void Appliquerbut_Click(object sender, RoutedEventArgs e)
        {
            // Read before the preview is stopped, so the selection the user made is the one
            // applied.
            int indexwebcamselectionne = listwebcamlstbx.SelectedIndex;
            demmararretprevisu(false, numwebcamchoisie, 0, 0);

            numcapabilitychoisi = listparamlstbx.SelectedIndex;
            if (numcapabilitychoisi < 0)
            {
                numcapabilitychoisi = 0;
            }
            int resact = 0;
            if (CamActive == true)
            {
                resact = 1;
            }

            // Sent as { format index, 1 if active else 0 }; for example format 2 with the camera
            // active gives { 2, 1 }.
            RaiseWebcamProprieteEvent(new int[] { numcapabilitychoisi, resact });

            if (indexwebcamselectionne >= 0)
            {
                // Converts the list position into the device index through listewebcamnomnum,
                // since some devices may be left out of the list.
                numwebcamchoisie = listewebcamnomnum[indexwebcamselectionne].numWebcam;
                RaiseWebcamNumEvent(numwebcamchoisie);
            }
            // Restarts with the possibly new device; if nothing was selected, the previous device
            // is used.
            demmararretprevisu(true, numwebcamchoisie, numcapabilitychoisi, 0);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lacapturevideo.ImageNouvEvent -= Lacapturevideo_ImageNouvEvent;
            imagesdesabonnees = true;
            // Loaded attaches the list handlers again.
            listwebcamlstbx.SelectionChanged -= listwebcamlstbx_SelectionChanged;
            listparamlstbx.SelectionChanged -= listparamlstbx_SelectionChanged;
            // Stops the preview so the device is released while the control is off screen.
            demmararretprevisu(false, 0, 0, 0);
        }
    }


    /// <summary>
    /// Carries a single int for WebcamNumEvent and WebcamReadyEvent; it does not derive from
    /// EventArgs.
    /// </summary>
    public class IntEventArgs
    {
        public IntEventArgs(int s)
        {
            IntData = s;
        }

        public int IntData { get; private set; }
    }

    /// <summary>
    /// Carries the format index and active flag for WebcamProprieteEvent; the array is stored as
    /// given, not copied.
    /// </summary>
    public class IntArrayEventArgs
    {
        public IntArrayEventArgs(int[] s)
        {
            IntData = s;
        }

        public int[] IntData { get; private set; }
    }
}
