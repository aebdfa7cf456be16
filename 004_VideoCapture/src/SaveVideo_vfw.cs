using System;
using System.IO;
using System.Windows;
using AForge.Video.VFW;
using System.Threading;

namespace VideoCapture
{
    /// <summary>
    /// Writes the webcam feed to an AVI file in the user's Videos folder, using the Video for
    /// Windows codec named "xvid".
    /// </summary>
    public class SaveVideo_vfw
    {
        public AVIWriter VFWriter = new AVIWriter();
        public String DossierdelavideoTemp = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

        public void enregistrervideo(int width, int height, int framerate, string identifiewebcam)
        {

            VFWriter = new AVIWriter("xvid");

            if (VFWriter != null)
            {
                // A full path, such as the one WebcamGal's recording is given, is used as it is.
                // Otherwise every recording from the same camera goes to the same file name, so a
                // new recording overwrites the previous one.
                string filename = Path.IsPathRooted(identifiewebcam) ? identifiewebcam : this.DossierdelavideoTemp + Path.DirectorySeparatorChar + "videotest"+ identifiewebcam + ".avi";


                try
                {
                    
                    VFWriter.Open(filename, width, height);
                    VFWriter.FrameRate = framerate;
                    VFWriter.Quality = 1;
                }
                catch (Exception e)
                {
                    // A failure to open shows a message and does not throw, so the caller carries
                    // on with a writer that was never opened.
                    MessageBox.Show(e.Message);
                }
            }
        }

        public void arretenregistrvideo()
        {
            // The writer open now is the one closed, even if a new recording replaces it meanwhile.
            AVIWriter writerencours = VFWriter;
            (new Thread(() =>
            {
                // The 200 ms pause lets a frame being added finish before the file is closed.
                Thread.Sleep(200);
                writerencours.Close();

            })).Start();


            
        }
    }
}
