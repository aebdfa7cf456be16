using System.Drawing;
using System.IO;
using AforgeVideoWrapper;
using VideoCapture;
using Xunit;

namespace Tests
{
    public class VideoWrapTests
    {
        /// <summary>
        /// Writes a video of n frames through the project's FFmpeg recorder, frame i filled with
        /// the colour (i * 20, 0, 0), so that a frame read back tells its number.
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

        [Fact]
        public void UneVideoEnregistreeSeRelitAvecSesImagesEtSaFrequence()
        {
            string chemin = EcrireVideo(12, 30);
            var lecteur = new VideoWrap();
            Assert.Equal(12, lecteur.NbFrameVideo(chemin));
            Assert.Equal(30, lecteur.FreqVideo(chemin));
        }
    }
}
