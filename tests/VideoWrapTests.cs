using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using AforgeVideoWrapper;
using VideoCapture;
using Xunit;

namespace Tests
{
    public class VideoWrapTests
    {
        /// <summary>
        /// Writes a video of n frames through the project's FFmpeg recorder, frame i filled with
        /// the colour (i * 20, 0, 0), so that a frame read back tells which one it is.
        /// </summary>
        public static string EcrireVideo(int n, int frequence)
        {
            string chemin = Path.Combine(Path.GetTempPath(), "video" + n + "_" + frequence + ".mp4");
            var enregistreur = new SaveVideo_ffmpeg(2000000);
            enregistreur.enregistrervideo(64, 48, frequence, chemin);
            for (int i = 0; i < n; i++)
                using (var image = new Bitmap(64, 48))
                {
                    using (var g = Graphics.FromImage(image)) g.Clear(Color.FromArgb(i * 20, 0, 0));
                    enregistreur.writervideo.WriteVideoFrame(image);
                }
            enregistreur.arretenregistrvideo(false);
            return chemin;
        }

        /// <summary>
        /// The index of the frame written by EcrireVideo that an image shows.
        /// </summary>
        static int IndexImage(Bitmap image)
        {
            return (int)System.Math.Round(image.GetPixel(32, 24).R / 20.0);
        }

        /// <summary>
        /// Every NouvImageEvent as (number, index of the frame shown).
        /// </summary>
        static List<int[]> Ecouter(VideoWrap lecteur)
        {
            var images = new List<int[]>();
            lecteur.NouvImageEvent += (s, e) => { lock (images) images.Add(new[] { e.numimage, IndexImage(e.Limage) }); };
            return images;
        }

        [Fact]
        public void UneVideoEnregistreeSeRelitAvecSesImagesEtSaFrequence()
        {
            string chemin = EcrireVideo(12, 30);
            var lecteur = new VideoWrap();
            Assert.Equal(12, lecteur.NbFrameVideo(chemin));
            Assert.Equal(30, lecteur.FreqVideo(chemin));
            // 25 images/s: half of ten, rounded up.
            Assert.Equal(30, lecteur.FreqVideo(EcrireVideo(3, 25)));
        }

        [Fact]
        public void UnFichierIllisibleNeDonneNiImagesNiFrequence()
        {
            string chemin = Path.GetTempFileName();
            File.WriteAllText(chemin, "pas une vidéo");
            var lecteur = new VideoWrap();
            Assert.Equal(0, lecteur.NbFrameVideo(chemin));
            Assert.Equal(0, lecteur.FreqVideo(chemin));
        }

        [Fact]
        public void AtteindreFramePublieLImageVisee()
        {
            var lecteur = new VideoWrap();
            var images = Ecouter(lecteur);
            lecteur.AtteindreFrame(3);
            Assert.Empty(images);

            lecteur.ouvrirvideo(EcrireVideo(12, 30));
            lecteur.AtteindreFrame(5);
            lecteur.AtteindreFrame(8);
            lecteur.AtteindreFrame(2);
            Assert.Equal(new[] { new[] { 6, 5 }, new[] { 9, 8 }, new[] { 3, 2 } }, images);
        }

        static List<int[]> Lire(int frequence, out VideoWrap lecteur, out ManualResetEvent fin, bool frequencefixee = true, int dureegestionnaire = 0)
        {
            string chemin = EcrireVideo(12, frequence);
            lecteur = new VideoWrap();
            if (dureegestionnaire > 0) lecteur.NouvImageEvent += (s, e) => Thread.Sleep(dureegestionnaire);
            var images = Ecouter(lecteur);
            lecteur.ouvrirvideo(chemin);
            if (frequencefixee) lecteur.freqdelavideo = lecteur.FreqVideo(chemin);
            lecteur.lecture(100, 0);
            var arrivee = new ManualResetEvent(false);
            lecteur.StopLectureEvent += (s, e) => arrivee.Set();
            fin = arrivee;
            return images;
        }

        [Theory]
        [InlineData(30, true, 0)]
        // Under 30 images/s, one image per tick at the video's own rate.
        [InlineData(20, true, 0)]
        // freqdelavideo left unset: ouvrirvideo sets it.
        [InlineData(30, false, 0)]
        // A handler slower than the timer: the ticks that come meanwhile are skipped, so each image
        // is handled in full before the next one is read, and the end comes after the last one.
        [InlineData(30, true, 100)]
        public void LaLecturePublieLesImagesDansLOrdreJusquALaFin(int frequence, bool frequencefixee, int dureegestionnaire)
        {
            var images = Lire(frequence, out VideoWrap lecteur, out ManualResetEvent fin, frequencefixee, dureegestionnaire);
            Assert.True(lecteur.Lectureencours);
            Assert.True(fin.WaitOne(5000));
            Assert.False(lecteur.Lectureencours);
            for (int i = 0; i < 11; i++)
                Assert.Equal(new[] { i + 2, i + 1 }, images[i]);
            Assert.Equal(11, images.Count);
        }

        [Fact]
        public void UneVideoA60ImagesSecondeSauteUneImageSurDeux()
        {
            var images = Lire(60, out VideoWrap lecteur, out ManualResetEvent fin);
            Assert.True(fin.WaitOne(5000));
            Assert.Equal(new[] { 3, 5, 7, 9, 11 }, images.ConvertAll(i => i[0]));
            Assert.Equal(new[] { 2, 4, 6, 8, 10 }, images.ConvertAll(i => i[1]));
        }

        [Fact]
        public void PauseEtStopArretentLesImages()
        {
            var images = Lire(30, out VideoWrap lecteur, out ManualResetEvent fin);
            lecteur.pause();
            Assert.True(fin.WaitOne(0));
            Assert.False(lecteur.Lectureencours);
            Thread.Sleep(200);
            int apresPause = images.Count;
            Thread.Sleep(200);
            Assert.Equal(apresPause, images.Count);
            Assert.True(apresPause < 11);

            lecteur.lecture(100, 4);
            Thread.Sleep(100);
            lecteur.stop();
            Thread.Sleep(200);
            int[] derniere = images[images.Count - 1];
            Thread.Sleep(200);
            // stop revient à la première image et la publie.
            Assert.Equal(new[] { 1, 0 }, derniere);
            Assert.Equal(derniere, images[images.Count - 1]);
            Assert.False(lecteur.Lectureencours);
        }
    }
}
