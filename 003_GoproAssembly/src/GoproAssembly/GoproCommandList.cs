using System.Collections.Generic;

namespace GoproAssembly
{
    /// <summary>
    /// liste des adresses et des commandes du gopro
    /// </summary>
    public class GoproCommandList
    {
        /// <summary>
        /// The command names and query strings are appended directly after the trailing slash.
        /// </summary>
        public static string ADRESSEGOPRO { get { return "http://" + AdresseIP + "/camera/"; } }
        public static string ADRESSEVIDEOS { get { return "http://" + AdresseIP + ":8080/DCIM/100GOPRO/"; } }
        /// <summary>
        /// Fixed address of the first recording only; other files must come from the listing.
        /// </summary>
        public static string ADRESSEVIDEO1 { get { return ADRESSEVIDEOS + "GOPR0001.MP4"; } }

        /// <summary>
        /// adresse IP du gopro
        /// </summary>
        public static string AdresseIP = "10.5.5.9";

        /// <summary>
        /// mot de passe du gopro
        /// </summary>
        public static string Mdp = "PLACEHOLDER_PASSWORD";

        /// <summary>
        /// correspondance entre le nom de la commande et son adresse
        /// </summary>
        public Dictionary<nomdecommande, string> Listedecommandes = new Dictionary<nomdecommande, string>()
        {
            { nomdecommande.Debvideo, "SH?t=" + Mdp + "&p=%01" },
            { nomdecommande.Finvideo, "SH?t=" + Mdp + "&p=%00" },
            { nomdecommande.CameraOn, "PW?t=" + Mdp + "&p=%01" },
            { nomdecommande.CameraOff, "PW?t=" + Mdp + "&p=%00" },
            { nomdecommande.PreviewOn, "PV?t=" + Mdp + "&p=%02" },
            { nomdecommande.PreviewOff, "PV?t=" + Mdp + "&p=%00" },
            { nomdecommande.P720_60, "VR?t=" + Mdp + "&p=%03" },
            { nomdecommande.WXGA_120, "VR?t=" + Mdp + "&p=%01" },
            { nomdecommande.SupprDer, "DL?t=" + Mdp },
            { nomdecommande.SupprTout, "DA?t=" + Mdp }
        };

        /// <summary>
        /// renvoie l'adresse de la commande demandée
        /// </summary>
        /// <param name="unecommande">nom de la commande</param>
        /// <returns>adresse de la commande, null si inconnue</returns>
        public static string GoprocommandToString(nomdecommande unecommande)
        {
            // A new instance is built on every call, so the dictionary is rebuilt each time and
            // reflects the current password.
            GoproCommandList listecommandes = new GoproCommandList();
            string retour = "";
            // An unknown name leaves retour null, since TryGetValue resets the out value to its
            // default.
            listecommandes.Listedecommandes.TryGetValue(unecommande, out retour);
            return retour;
        }
    }
}
