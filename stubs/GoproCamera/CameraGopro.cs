// Stand-in for the GoPro camera, a device that is not rebuilt here: it listens on 127.0.0.1,
// port 80 for the commands of GoproCommandList (/camera/XX?t=PASSWORD&p=%NN) and port 8080 for
// its folder of recordings (/DCIM/100GOPRO/). A recording is a small text file GOPRnnnn.MP4 that
// tells when it started and ended, not a video.
// Start: mono GoproCamera.exe FOLDER PASSWORD (the folder holds the camera's files).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GoproCamera
{
    public class CameraGopro
    {
        private readonly string dossier;
        private readonly string mdp;
        private readonly HttpListener ecoute = new HttpListener();
        private DateTime? debutenregistrement;

        public CameraGopro(string dossier, string mdp)
        {
            this.dossier = dossier;
            this.mdp = mdp;
            ecoute.Prefixes.Add("http://127.0.0.1:80/");
            ecoute.Prefixes.Add("http://127.0.0.1:8080/");
        }

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage : GoproCamera.exe DOSSIER MOTDEPASSE");
                return;
            }
            new CameraGopro(args[0], args[1]).Demarrer();
            Console.WriteLine("caméra à l'écoute sur 127.0.0.1, ports 80 et 8080 (Ctrl+C pour arrêter)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Demarrer()
        {
            Directory.CreateDirectory(dossier);
            ecoute.Start();
            new Thread(() =>
            {
                while (ecoute.IsListening)
                {
                    try
                    {
                        Repondre(ecoute.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Arreter()
        {
            ecoute.Close();
        }

        private void Repondre(HttpListenerContext contexte)
        {
            string chemin = contexte.Request.Url.AbsolutePath;
            byte[] corps = new byte[0];
            int statut = 200;
            if (contexte.Request.Url.Port != 8080)
                statut = Commande(chemin, contexte.Request.RawUrl);
            else if (chemin == "/DCIM/100GOPRO/")
                corps = Encoding.UTF8.GetBytes("<html><body>" + string.Concat(Fichiers().Select(f => "<a href=\"" + WebUtility.HtmlEncode(f.Name) + "\">" + WebUtility.HtmlEncode(f.Name) + "</a><br>")) + "</body></html>");
            else if (chemin.StartsWith("/DCIM/100GOPRO/") && File.Exists(Path.Combine(dossier, Path.GetFileName(chemin))))
                corps = File.ReadAllBytes(Path.Combine(dossier, Path.GetFileName(chemin)));
            else
                statut = 404;
            contexte.Response.StatusCode = statut;
            contexte.Response.ContentLength64 = corps.Length;
            contexte.Response.OutputStream.Write(corps, 0, corps.Length);
            contexte.Response.Close();
        }

        private FileInfo[] Fichiers()
        {
            return new DirectoryInfo(dossier).GetFiles().OrderBy(f => f.Name).ToArray();
        }

        /// <summary>
        /// 403 for a wrong password, 404 for an unknown command, else 200.
        /// </summary>
        private int Commande(string chemin, string url)
        {
            string requete = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
            var parametres = requete.Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            string t, p;
            parametres.TryGetValue("p", out p);
            if (!chemin.StartsWith("/camera/")) return 404;
            if (!parametres.TryGetValue("t", out t) || Uri.UnescapeDataString(t) != mdp) return 403;
            switch (chemin.Substring("/camera/".Length))
            {
                case "SH":
                    if (p == "%01")
                        debutenregistrement = DateTime.Now;
                    else if (p == "%00" && debutenregistrement != null)
                    {
                        int numero = Fichiers().Select(f => f.Name).Where(n => n.StartsWith("GOPR") && n.EndsWith(".MP4"))
                            .Select(n => int.TryParse(n.Substring(4, n.Length - 8), out int k) ? k : 0).DefaultIfEmpty(0).Max() + 1;
                        File.WriteAllText(Path.Combine(dossier, "GOPR" + numero.ToString("D4") + ".MP4"), "enregistrement du " + debutenregistrement.Value.ToString("o") + " au " + DateTime.Now.ToString("o"));
                        debutenregistrement = null;
                    }
                    return 200;
                case "DL":
                    FileInfo dernier = Fichiers().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).LastOrDefault();
                    if (dernier != null) dernier.Delete();
                    return 200;
                case "DA":
                    foreach (FileInfo f in Fichiers()) f.Delete();
                    return 200;
                // In this stub these commands change nothing and only answer 200, whereas the
                // camera itself acts on them.
                case "PW":
                case "PV":
                case "VR":
                    return 200;
                default:
                    return 404;
            }
        }
    }
}
