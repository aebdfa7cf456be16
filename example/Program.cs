/*
 * Runs one of three console demos chosen by the first argument. The first plays a video file
 * through VideoWrap. The second lists the webcams and previews, then records, webcam 0 through
 * Videocapture. The third sends start and stop commands to a GoPro and downloads a recording
 * through GoproCommandList and GoproLink. Each demo keeps the process alive until its work ends,
 * by waiting on an event, sleeping for fixed times or polling a download.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using AforgeVideoWrapper;
using GoproAssembly;
using VideoCapture;

namespace Example
{
    /// <summary>
    /// Exemple d'utilisation des bibliothèques : video FICHIER, webcam, gopro MDP.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no argument the empty string is switched on, which falls to the usage line, as
            // does any unknown first word.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "video":
                    Video(args[1]);
                    break;
                case "webcam":
                    Webcam();
                    break;
                case "gopro":
                    Gopro(args[1]);
                    break;
                default:
                    Console.WriteLine("usage : Example.exe video FICHIER | webcam | gopro MOTDEPASSE");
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
            // A file that VideoWrap cannot read reports 0 frames, so the demo ends before any
            // handler is attached or playback starts.
            if (nbimages == 0) return;

            // Attached before ouvrirvideo and AtteindreFrame, so the frame published by the seek
            // is printed too.
            lecteur.NouvImageEvent += (s, e) => Console.WriteLine("image " + e.numimage + " (" + e.Limage.Width + "x" + e.Limage.Height + ")");
            lecteur.ouvrirvideo(fichier);
            Console.WriteLine("atteindre l'image " + nbimages / 2 + " :");
            // Middle frame by integer division: 12 frames give 12 / 2 = 6, and 11 frames give 5.
            lecteur.AtteindreFrame((int)(nbimages / 2));

            Console.WriteLine("lecture à 100 % :");
            // Set from StopLectureEvent, which playback raises once it has finished; WaitOne keeps
            // Main, and so the process, alive until then.
            ManualResetEvent fin = new ManualResetEvent(false);
            lecteur.lecture(100, 0);
            lecteur.StopLectureEvent += (s, e) => fin.Set();
            fin.WaitOne();
            Console.WriteLine("fin de la lecture");
        }

        /// <summary>
        /// Liste les webcams et leurs modes, prévisualise la webcam 0 une seconde puis l'enregistre
        /// deux secondes dans le fichier webcam0.avi du dossier Videocapture.DossierdelavideoTemp.
        /// </summary>
        static void Webcam()
        {
            Videocapture capture = new Videocapture("FFMPEG", 1000000);
            List<string> webcams = capture.getCamList();
            Console.WriteLine(webcams.Count + " webcam(s)");
            for (int i = 0; i < webcams.Count; i++)
            {
                Console.WriteLine(i + " : " + webcams[i]);
                foreach (string mode in capture.listerproprietewebcam(i))
                    Console.WriteLine("    " + mode);
            }
            if (webcams.Count == 0) return;

            capture.Startpreview(0, 0, 0);
            Thread.Sleep(1000);
            capture.StopPreview();
            Console.WriteLine("prévisualisation d'une seconde : " + capture.nbimageslues + " images");

            capture.Startpreview(0, 0, 2);
            Thread.Sleep(2000);
            capture.StopPreview();
            //le fichier est fermé 200 ms après l'arrêt
            Thread.Sleep(1000);
            string fichier = Path.Combine(Videocapture.DossierdelavideoTemp, "webcam0.avi");
            // The file is opened again with a fresh VideoWrap to count the frames it really holds,
            // which can differ from the count of frames the capture read.
            Console.WriteLine("enregistrement de deux secondes : " + capture.nbimageslues + " images, fichier " + fichier + " : " + new VideoWrap().NbFrameVideo(fichier) + " images");
        }

        /// <summary>
        /// Avec la caméra à l'écoute sur cette machine : démarre et arrête un enregistrement, liste
        /// les enregistrements et télécharge le premier dans le dossier courant.
        /// </summary>
        static void Gopro(string mdp)
        {
            // These are shared static settings of GoproCommandList. Each command string built
            // afterwards carries the password held at that moment, so they must be set first.
            GoproCommandList.AdresseIP = "127.0.0.1";
            GoproCommandList.Mdp = mdp;
            // commandepourgopro returns whether the camera accepted the command, so True or False
            // is printed.
            Console.WriteLine("début d'enregistrement : " + GoproLink.commandepourgopro(GoproCommandList.GoprocommandToString(nomdecommande.Debvideo)));
            Thread.Sleep(1000);
            Console.WriteLine("fin d'enregistrement : " + GoproLink.commandepourgopro(GoproCommandList.GoprocommandToString(nomdecommande.Finvideo)));

            List<string> enregistrements = GoproLink.listeenregistrements(GoproCommandList.ADRESSEVIDEOS);
            Console.WriteLine("enregistrements : " + string.Join(", ", enregistrements));
            if (enregistrements.Count == 0) return;

            // telecharg1fichier returns a WebClient whose download goes on in the background.
            // IsBusy is polled until it ends; then the client is disposed and the saved file,
            // named after the recording in the current folder, is measured.
            WebClient client = GoproLink.telecharg1fichier(GoproCommandList.ADRESSEVIDEOS + enregistrements[0], enregistrements[0]);
            while (client.IsBusy) Thread.Sleep(50);
            client.Dispose();
            Console.WriteLine("téléchargé : " + enregistrements[0] + " (" + new FileInfo(enregistrements[0]).Length + " octets)");
        }
    }
}
