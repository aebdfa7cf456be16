using System;
using System.Threading;
using AforgeVideoWrapper;

namespace Example
{
    /// <summary>
    /// Exemple d'utilisation des bibliothèques : video FICHIER, webcam, gopro MDP.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "video":
                    Video(args[1]);
                    break;
                default:
                    Console.WriteLine("usage : Example.exe video FICHIER");
                    break;
            }
        }

        /// <summary>
        /// Ouvre la vidéo, va à son image du milieu puis la lit en entier à vitesse normale.
        /// </summary>
        static void Video(string fichier)
        {
            VideoWrap lecteur = new VideoWrap();
            long nbimages = lecteur.NbFrameVideo(fichier);
            lecteur.freqdelavideo = lecteur.FreqVideo(fichier);
            Console.WriteLine("images : " + nbimages + ", fréquence : " + lecteur.freqdelavideo);
            if (nbimages == 0) return;

            lecteur.NouvImageEvent += (s, e) => Console.WriteLine("image " + e.numimage + " (" + e.Limage.Width + "x" + e.Limage.Height + ")");
            lecteur.ouvrirvideo(fichier);
            Console.WriteLine("atteindre l'image " + nbimages / 2 + " :");
            lecteur.AtteindreFrame((int)(nbimages / 2));

            Console.WriteLine("lecture à 100 % :");
            ManualResetEvent fin = new ManualResetEvent(false);
            lecteur.lecture(100, 0);
            lecteur.StopLectureEvent += (s, e) => fin.Set();
            fin.WaitOne();
            Console.WriteLine("fin de la lecture");
        }
    }
}
