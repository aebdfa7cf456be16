// Stand-in for the AForge.Video.VFW library (Video for Windows), which neither this system nor a
// package registry here has: only the members that the project calls. It writes a real AVI file
// through ffmpeg, run as a child process.
using System.Diagnostics;
using System.Drawing;
using System.IO;
using AForge.Video.FFMPEG;

namespace AForge.Video.VFW
{
    public class AVIWriter
    {
        private readonly string codec;
        private string fichier;
        private int width, height;
        private Process encodeur;

        /// <summary>
        /// Frames per second, read when the first frame is added.
        /// </summary>
        public int FrameRate { get; set; } = 25;

        /// <summary>
        /// Kept for the callers; ffmpeg's own quality for the codec is used.
        /// </summary>
        public int Quality { get; set; } = -1;

        /// <summary>
        /// Uncompressed frames.
        /// </summary>
        public AVIWriter() : this(null)
        {
        }

        /// <summary>
        /// codec is a four-character code, such as "xvid", written as MPEG-4 with that tag.
        /// </summary>
        public AVIWriter(string codec)
        {
            this.codec = codec;
        }

        public void Open(string fileName, int width, int height)
        {
            Close();
            File.WriteAllBytes(fileName, new byte[0]);
            fichier = fileName;
            this.width = width;
            this.height = height;
        }

        public void AddFrame(Bitmap frameImage)
        {
            if (fichier == null) throw new IOException("An AVI file must be opened before adding frames.");
            if (encodeur == null)
                encodeur = FluxBrut.LancerEncodeur(fichier, width, height, FrameRate, (codec == null ? "-c:v rawvideo" : "-c:v mpeg4 -vtag " + codec) + " -f avi");
            FluxBrut.Ecrire(encodeur.StandardInput.BaseStream, frameImage, width, height);
        }

        public void Close()
        {
            FluxBrut.Fermer(encodeur, true);
            encodeur = null;
            fichier = null;
        }
    }
}
