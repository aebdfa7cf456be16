/*
 * Writes MPEG-4 video files through the AForge FFmpeg wrapper. enregistrervideo opens a fresh
 * writer with the coefficient given at construction, and the capture code feeds it frames through
 * the public writervideo field. arretenregistrvideo closes the writer after a short pause, by
 * default on a new thread so the caller does not wait.
 */
using System;
using System.Threading;

namespace VideoCapture
{
    public class SaveVideo_ffmpeg
    {
        public AForge.Video.FFMPEG.VideoFileWriter writervideo = new AForge.Video.FFMPEG.VideoFileWriter();

        /// <summary>
        /// Passed to Open as the encoding rate; the constructor always replaces this 5000.
        /// </summary>
        int coefencodage = 5000;

        public SaveVideo_ffmpeg(int coef)
        {
            coefencodage = coef;
        }

        public void enregistrervideo(int width, int height, int framerate, string lefichierVideo)
        {
            writervideo = new AForge.Video.FFMPEG.VideoFileWriter();
            writervideo.Open(lefichierVideo, width, height, framerate, AForge.Video.FFMPEG.VideoCodec.MPEG4, coefencodage);
        }

        public void arretenregistrvideo(Boolean Threadmodeon=true)
        {
            // The writer open now is the one closed, even if a new recording replaces it meanwhile.
            AForge.Video.FFMPEG.VideoFileWriter writerencours = writervideo;
            if (Threadmodeon == true)
            {
                (new Thread(() =>
                {
                    Thread.Sleep(200);
                    writerencours.Close();
                    writerencours.Dispose();

                })).Start();
            }
            else
            {
                Thread.Sleep(200);
                writervideo.Close();
                writervideo.Dispose();
            }

        }
    }
}
