/*
 * Drives Videocapture from end to end. Each fact lists cameras with getCamList, starts a preview
 * with Startpreview(camera, mode, third argument), sleeps so frames arrive, then stops. It then
 * checks either the frames gathered through ImageNouvEvent or the AVI read back with
 * VideoFileReader. The images list is filled from the capture's event thread and read from the
 * test thread, so every access takes a lock. The last fact calls SaveVideo_ffmpeg directly to
 * check that a pending stop of one file leaves the next file open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using AForge.Video.FFMPEG;
using VideoCapture;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs with the stand-in webcams; every recording goes to the file "webcam" + camera + ".avi"
    /// in Videocapture.DossierdelavideoTemp, so these tests run one after the other.
    /// </summary>
    public class VideocaptureTests : IDisposable
    {
        readonly Videocapture capture = new Videocapture("FFMPEG", 1000000);
        readonly List<Bitmap> images = new List<Bitmap>();

        public VideocaptureTests()
        {
            capture.ImageNouvEvent += (s, e) => { lock (images) images.Add(e.lebitmap); };
        }

        public void Dispose()
        {
            // Facts often stop the preview themselves, so a second StopPreview here must be
            // accepted.
            capture.StopPreview();
        }

        int NbImages()
        {
            lock (images) return images.Count;
        }

        static string Fichier(int webcam)
        {
            return Path.Combine(Videocapture.DossierdelavideoTemp, "webcam" + webcam + ".avi");
        }

        /// <summary>
        /// Waits for the recorder's delayed close, then reads the recording back.
        /// </summary>
        static VideoFileReader Relire(string fichier)
        {
            // If the close takes longer than this wait, Open may see an unfinished file.
            Thread.Sleep(800);
            var lecteur = new VideoFileReader();
            lecteur.Open(fichier);
            return lecteur;
        }

        [Fact]
        public void SansWebcamLaListeEstVideEtRienNeDemarre()
        {
            // With STUB_WEBCAMS set to "0" no camera is listed, so Startpreview has no device and
            // must leave videoSource null.
            Environment.SetEnvironmentVariable("STUB_WEBCAMS", "0");
            try
            {
                Assert.Empty(capture.getCamList());
                capture.Startpreview(0, 0, 0);
                Assert.Null(capture.videoSource);
            }
            finally
            {
                // Clearing the variable restores the two cameras that the following facts expect.
                Environment.SetEnvironmentVariable("STUB_WEBCAMS", null);
            }
        }

        [Fact]
        public void LesWebcamsEtLeursModesSontListes()
        {
            Assert.Equal(2, capture.getCamList().Count);
            // Each mode is a frame size followed by a frame rate, so mode 1 is 320x240 at 15.
            Assert.Equal(new[] { "{Width=640, Height=480} 30", "{Width=320, Height=240} 15" }, capture.listerproprietewebcam(1));
        }

        [Fact]
        public void LaPrevisualisationPublieLesImagesDuModeChoisiJusquALArret()
        {
            capture.getCamList();
            capture.Startpreview(1, 1, 0);
            Thread.Sleep(500);
            capture.StopPreview();
            int n = NbImages();
            // At 15 frames per second, 500 ms gives about 7 or 8 frames; the range 4 to 10 allows
            // for start-up delay and timer jitter.
            Assert.InRange(n, 4, 10);
            Assert.Equal(new Size(320, 240), images[0].Size);
            // Different first pixels show that frames change rather than one image being repeated.
            Assert.NotEqual(images[0].GetPixel(0, 0), images[1].GetPixel(0, 0));
            Thread.Sleep(300);
            // After the stop and another 300 ms, the count must not grow.
            Assert.Equal(n, NbImages());
        }

        [Fact]
        public void LEnregistrementEcritChaqueImageJusquALArret()
        {
            File.Delete(Fichier(0));
            capture.getCamList();
            // Third argument 2 records with the preview; the other facts use 0 for preview only
            // and 1 to record once enregistrementvideoencours is set.
            capture.Startpreview(0, 1, 2);
            Thread.Sleep(700);
            capture.StopPreview();
            using (var lecteur = Relire(Fichier(0)))
            {
                // The file must hold exactly the frames counted in nbimageslues, none dropped or
                // doubled.
                Assert.Equal(capture.nbimageslues, lecteur.FrameCount);
                Assert.Equal(15, lecteur.FrameRate);
                Assert.Equal(new Size(320, 240), lecteur.ReadVideoFrame().Size);
            }
        }

        [Fact]
        public void LEnregistrementSeulCommenceAvecLeDrapeauEtFinitAvecStoprecord()
        {
            capture.getCamList();
            capture.Startpreview(1, 0, 1);
            Thread.Sleep(300);
            int debut = capture.nbimageslues;
            capture.enregistrementvideoencours = true;
            Thread.Sleep(500);
            capture.Stoprecord();
            int fin = capture.nbimageslues;
            using (var lecteur = Relire(Fichier(1)))
            {
                // Frames are written once the flag is set, none before.
                Assert.InRange(lecteur.FrameCount, 1, fin - debut + 1);
                // Camera 1 mode 0 is 640x480, per the listing.
                Assert.Equal(new Size(640, 480), lecteur.ReadVideoFrame().Size);
            }
            // Stoprecord ends only the recording; the camera keeps running.
            Assert.True(capture.videoSource.IsRunning);
        }

        [Fact]
        public void RelancerLaPrevisualisationArreteLaWebcamPrecedente()
        {
            capture.getCamList();
            capture.Startpreview(0, 0, 0);
            // Restarting without a stop must stop the first camera, or its frames would still
            // arrive after StopPreview.
            capture.Startpreview(0, 1, 0);
            Thread.Sleep(200);
            capture.StopPreview();
            // Lets frames already in flight land before the reference count is taken.
            Thread.Sleep(200);
            int n = NbImages();
            Thread.Sleep(300);
            Assert.Equal(n, NbImages());
        }

        [Fact]
        public void ApresStopPreviewUnePrevisualisationSansEnregistrementNEcritRien()
        {
            capture.getCamList();
            capture.Startpreview(0, 1, 2);
            Thread.Sleep(200);
            capture.StopPreview();
            // StopPreview clears the recording flag, so the next preview with 0 writes nothing,
            // while the growing count shows it still runs.
            Assert.False(capture.enregistrementvideoencours);
            capture.Startpreview(0, 1, 0);
            Thread.Sleep(500);
            int n = NbImages();
            Thread.Sleep(300);
            Assert.True(NbImages() > n);
        }

        [Fact]
        public void UnArretEnAttenteNeFermePasLEnregistrementSuivant()
        {
            // Uses the temp folder, so the webcam files are untouched.
            string premier = Path.Combine(Path.GetTempPath(), "premier.avi"), second = Path.Combine(Path.GetTempPath(), "second.avi");
            var enregistreur = new SaveVideo_ffmpeg(1000000);
            var image = new Bitmap(32, 32);
            enregistreur.enregistrervideo(32, 32, 10, premier);
            enregistreur.writervideo.WriteVideoFrame(image);
            enregistreur.arretenregistrvideo();
            enregistreur.enregistrervideo(32, 32, 10, second);
            // Gives the pending stop from the parameterless call time to run while second is
            // already open.
            Thread.Sleep(400);
            enregistreur.writervideo.WriteVideoFrame(image);
            enregistreur.writervideo.WriteVideoFrame(image);
            // Both frames must reach second, proving the earlier stop did not close it.
            enregistreur.arretenregistrvideo(false);
            using (var lecteur = Relire(premier)) Assert.Equal(1, lecteur.FrameCount);
            using (var lecteur = Relire(second)) Assert.Equal(2, lecteur.FrameCount);
        }
    }
}
