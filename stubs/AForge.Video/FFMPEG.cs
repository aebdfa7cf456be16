// Stand-in for the AForge.Video.FFMPEG library, which no package registry here serves: only the
// members that the project calls. The work is handed on to ffmpeg and ffprobe, run as child
// processes, raw BGR frames going through their pipes.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace AForge.Video.FFMPEG
{
    /// <summary>
    /// The AForge library's VideoCodec also lists other codecs, such as WMV1 and MPEG2. This stub
    /// declares only MPEG4, and VideoFileWriter.Open ignores its codec argument, always encoding
    /// mpeg4.
    /// </summary>
    public enum VideoCodec
    {
        MPEG4
    }

    /// <summary>
    /// Copies 24-bit frames between bitmaps and the raw bgr24 byte layout of ffmpeg's pipes.
    /// </summary>
    internal static class FluxBrut
    {
        internal static Process Lancer(string programme, string arguments, bool entree)
        {
            var info = new ProcessStartInfo(programme, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = entree,
                RedirectStandardOutput = !entree,
                CreateNoWindow = true
            };
            return Process.Start(info);
        }

        /// <summary>
        /// ffmpeg encoding the raw frames written to its input into fichier, with the output
        /// options given.
        /// </summary>
        internal static Process LancerEncodeur(string fichier, int width, int height, int frequence, string sortie)
        {
            return Lancer("ffmpeg", "-v error -y -f rawvideo -pix_fmt bgr24 -s " + width + "x" + height + " -r " + frequence
                + " -i - " + sortie + " " + Argument(fichier), true);
        }

        internal static string Argument(string chemin)
        {
            return "\"" + chemin.Replace("\"", "\\\"") + "\"";
        }

        internal static void Ecrire(Stream flux, Bitmap image, int width, int height)
        {
            if (image.Width != width || image.Height != height)
                throw new ArgumentException("The frame's size differs from the video's.");
            Bitmap image24 = image.PixelFormat == PixelFormat.Format24bppRgb ? image : new Bitmap(width, height, PixelFormat.Format24bppRgb);
            if (image24 != image)
                using (Graphics g = Graphics.FromImage(image24))
                    g.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(0, 0, width, height), GraphicsUnit.Pixel);
            BitmapData donnees = image24.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] ligne = new byte[width * 3];
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(donnees.Scan0 + y * donnees.Stride, ligne, 0, ligne.Length);
                    flux.Write(ligne, 0, ligne.Length);
                }
            }
            finally
            {
                image24.UnlockBits(donnees);
                if (image24 != image) image24.Dispose();
            }
        }

        internal static Bitmap Lire(Stream flux, int width, int height)
        {
            byte[] brut = new byte[width * height * 3];
            int lu = 0;
            while (lu < brut.Length)
            {
                int n = flux.Read(brut, lu, brut.Length - lu);
                if (n <= 0) return null;
                lu += n;
            }
            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData donnees = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(brut, y * width * 3, donnees.Scan0 + y * donnees.Stride, width * 3);
            image.UnlockBits(donnees);
            return image;
        }

        internal static void Fermer(Process processus, bool attendre)
        {
            if (processus == null) return;
            if (attendre)
            {
                processus.StandardInput.Close();
                processus.WaitForExit();
            }
            else if (!processus.HasExited)
            {
                processus.Kill();
                processus.WaitForExit();
            }
            processus.Dispose();
        }
    }

    /// <summary>
    /// Reads a video file frame by frame.
    /// </summary>
    public class VideoFileReader : IDisposable
    {
        private Process decodeur;
        private int width, height;

        public bool IsOpen { get { return decodeur != null; } }
        public long FrameCount { get; private set; }
        public double FrameRate { get; private set; }

        public void Open(string fileName)
        {
            Close();
            if (!File.Exists(fileName)) throw new IOException("Cannot open the file " + fileName);
            Process sonde = FluxBrut.Lancer("ffprobe", "-v error -select_streams v:0 -count_packets -show_entries stream=width,height,r_frame_rate,nb_read_packets -of csv=p=0 " + FluxBrut.Argument(fileName), false);
            string[] champs = sonde.StandardOutput.ReadToEnd().Trim().Split(',');
            sonde.WaitForExit();
            if (sonde.ExitCode != 0 || champs.Length < 4) throw new IOException("Cannot read a video in " + fileName);
            width = int.Parse(champs[0]);
            height = int.Parse(champs[1]);
            string[] fraction = champs[2].Split('/');
            FrameRate = double.Parse(fraction[0], CultureInfo.InvariantCulture) / (fraction.Length > 1 ? double.Parse(fraction[1], CultureInfo.InvariantCulture) : 1);
            FrameCount = long.Parse(champs[3]);
            decodeur = FluxBrut.Lancer("ffmpeg", "-v error -nostdin -i " + FluxBrut.Argument(fileName) + " -f rawvideo -pix_fmt bgr24 -", false);
        }

        /// <summary>
        /// The next frame as a new bitmap, null after the last one.
        /// </summary>
        public Bitmap ReadVideoFrame()
        {
            if (decodeur == null) throw new IOException("The video file is not open.");
            return FluxBrut.Lire(decodeur.StandardOutput.BaseStream, width, height);
        }

        public void Close()
        {
            FluxBrut.Fermer(decodeur, false);
            decodeur = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Writes a video file, MPEG-4 at the given bit rate; a file name with no extension gets an AVI
    /// container.
    /// </summary>
    public class VideoFileWriter : IDisposable
    {
        private Process encodeur;
        private int width, height;

        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec, int bitRate)
        {
            Close();
            this.width = width;
            this.height = height;
            string format = Path.GetExtension(fileName) == "" ? "-f avi" : "";
            encodeur = FluxBrut.LancerEncodeur(fileName, width, height, frameRate, "-c:v mpeg4 -b:v " + bitRate + " " + format);
        }

        public void WriteVideoFrame(Bitmap frame)
        {
            if (encodeur == null) throw new IOException("A video file must be opened before writing frames.");
            FluxBrut.Ecrire(encodeur.StandardInput.BaseStream, frame, width, height);
        }

        public void Close()
        {
            FluxBrut.Fermer(encodeur, true);
            encodeur = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
