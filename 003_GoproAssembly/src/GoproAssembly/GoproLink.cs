using mshtml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace GoproAssembly
{
    /// <summary>
    /// c'est le coeur du programme gopro
    /// </summary>
    public class GoproLink
    {
        /// <summary>
        /// cette fonction envoi une commande au gopro
        /// </summary>
        /// <param name="lacommande">adresse de la commande</param>
        /// <returns>true si ok,false si erreur</returns>
        public static bool commandepourgopro(string lacommande)
        {
            //permet de tester le retour
            bool retour = false;
            // Any failure, including a bad address or an unreachable camera, is swallowed and
            // reported only as false.
            try
            {
                // Only the request matters; the response stream is closed unread.
                using (var client = new WebClient())
                {
                    //on coupe le proxy sinon on peut pas envoyer de commandes
                    client.Proxy = null;
         
                    //on envoie la commande vers le gopro
                    client.OpenRead(GoproCommandList.ADRESSEGOPRO + lacommande).Close();

                }
                //si pas d'erreur c'est ok
                retour = true;

            }
            catch
            {
                //en cas d'erreur le retour est faux
                retour = false;
            }
            return retour;
        }

        /// <summary>
        /// cette fonction est utilisée pour telecharger les videos automatiquement
        /// lorsque celle ci est terminée, un telechargement est lancé
        /// </summary>
        /// <param name="adressedistante">adresse de la video</param>
        /// <param name="adresselocale">adresse à placer localement</param>
        /// <returns>le client qui effectue le telechargement</returns>
        public static WebClient telecharg1fichier(string adressedistante, string adresselocale)
        {

            // The client is not disposed here because the download is still running when the
            // method returns; the caller owns it and must dispose it after completion.
            WebClient client = new WebClient();
            client.Proxy = null;
            //telechargement en tache de fond en mode async pour ne pas bloquer le programme
            client.DownloadFileAsync(new Uri(adressedistante), adresselocale);
            // Callers can hook DownloadFileCompleted or DownloadProgressChanged on the returned
            // client, or cancel it.
            return client;
        }
        /// <summary>
        /// cette methode permet de récupérer les infos d'une page web sous forme de texte
        /// elle est utilisée ici pour ensuite récupérer les differents liens des videos
        /// </summary>
        /// <param name="adressedistante">adresse de la page des videos</param>
        /// <returns>la liste des liens des videos</returns>
        public static List<string> listeenregistrements(string adressedistante)
        {
            // Stays empty when the page holds no matching link.
            List<string> lienretour = new List<string>();
            string page = infosenregistrements(adressedistante);
            HTMLDocument doc = new HTMLDocument();
            IHTMLDocument2 htmlDocument = doc as IHTMLDocument2;
            // Writing the raw text into an MSHTML document lets the browser parser build the
            // element tree instead of parsing the HTML by hand.
            htmlDocument.write(page);
            foreach (IHTMLElement element in htmlDocument.all)
            {
                // Matching is case-insensitive on the visible link text, so both ".MP4" and ".mp4"
                // pass; the href attribute is not used.
                if (element.tagName == "A" && element.outerText.ToLower().Contains(".mp4"))
                {
                    // The link text is added as shown, so callers must prefix it with the folder
                    // address to download.
                    lienretour.Add(element.outerText);
                }
            }
            return lienretour;
        }

        /// <summary>
        /// Any network error propagates to the caller; nothing is caught here.
        /// </summary>
        public static string infosenregistrements(string adressedistante)
        {
            string retour = "";
            using (var client = new WebClient())
            {
                client.Proxy = null;
                retour = client.DownloadString(adressedistante);
            }
            return retour;
        }
    }
}
