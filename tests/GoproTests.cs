using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GoproAssembly;
using GoproCamera;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs against the camera stand-in on 127.0.0.1; each test starts with an empty folder.
    /// </summary>
    public class GoproTests : IDisposable
    {
        readonly string dossier = Path.Combine(Path.GetTempPath(), "gopro" + Guid.NewGuid().ToString("N"));
        readonly CameraGopro camera;

        public GoproTests()
        {
            camera = new CameraGopro(dossier, "motdepasse");
            camera.Demarrer();
            GoproCommandList.AdresseIP = "127.0.0.1";
            GoproCommandList.Mdp = "motdepasse";
        }

        public void Dispose()
        {
            camera.Arreter();
        }

        static bool Commande(nomdecommande nom)
        {
            return GoproLink.commandepourgopro(GoproCommandList.GoprocommandToString(nom));
        }

        static List<string> Enregistrements()
        {
            return GoproLink.listeenregistrements(GoproCommandList.ADRESSEVIDEOS);
        }

        [Fact]
        public void LaCommandePorteLeMotDePasseCourant()
        {
            // The command string embeds the password current at the call: SH with p=%01 for
            // starting a video, and DA with no p parameter.
            Assert.Equal("SH?t=motdepasse&p=%01", GoproCommandList.GoprocommandToString(nomdecommande.Debvideo));
            GoproCommandList.Mdp = "autre";
            Assert.Equal("DA?t=autre", GoproCommandList.GoprocommandToString(nomdecommande.SupprTout));
        }

        [Fact]
        public async Task LesCommandesSeSuiventSansAttendre()
        {
            // Each response left open would hold one of the two connections allowed per host.
            var tache = Task.Run(() =>
            {
                for (int i = 0; i < 4; i++)
                    Assert.True(Commande(nomdecommande.PreviewOn));
            });
            // WhenAny returns the task that finished first, so Same fails unless the four commands
            // are done within 20 seconds; the await after it rethrows any assertion that failed
            // inside the task.
            Assert.Same(tache, await Task.WhenAny(tache, Task.Delay(20000)));
            await tache;
        }

        [Fact]
        public void UneCommandeRefuseeOuSansReponseRendFaux()
        {
            GoproCommandList.Mdp = "mauvais";
            // A wrong password makes the camera answer 403. Next, an unknown command gets 404, and
            // an address where nothing listens gets no answer; each case gives false.
            Assert.False(Commande(nomdecommande.CameraOn));
            GoproCommandList.Mdp = "motdepasse";
            Assert.False(GoproLink.commandepourgopro("XX?t=motdepasse"));
            GoproCommandList.AdresseIP = "127.0.0.2";
            Assert.False(Commande(nomdecommande.CameraOn));
            // With that address, infosenregistrements throws WebException instead of returning a
            // value.
            Assert.Throws<WebException>(() => GoproLink.infosenregistrements(GoproCommandList.ADRESSEVIDEOS));
        }

        [Fact]
        public void LaListeSuitLesEnregistrementsEtLesSuppressions()
        {
            File.WriteAllText(Path.Combine(dossier, "notes.txt"), "pas une vidéo");
            // The camera's folder page links every file, notes.txt included, so an empty list
            // shows that listeenregistrements drops that name.
            Assert.Empty(Enregistrements());
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Commande(nomdecommande.Debvideo));
                Assert.True(Commande(nomdecommande.Finvideo));
            }
            Assert.Equal(new[] { "GOPR0001.MP4", "GOPR0002.MP4", "GOPR0003.MP4" }, Enregistrements());
            // SupprDer makes the camera delete its most recently written file, here GOPR0003.MP4.
            Assert.True(Commande(nomdecommande.SupprDer));
            Assert.Equal(new[] { "GOPR0001.MP4", "GOPR0002.MP4" }, Enregistrements());
            Assert.True(Commande(nomdecommande.SupprTout));
            Assert.Empty(Enregistrements());
        }

        [Fact]
        public void LeFichierTelechargeEstCeluiDeLaCamera()
        {
            Commande(nomdecommande.Debvideo);
            Commande(nomdecommande.Finvideo);
            // Saved beside the camera folder, not inside it, then compared byte for byte with the
            // camera's own file.
            string local = dossier + ".local";
            WebClient client = GoproLink.telecharg1fichier(GoproCommandList.ADRESSEVIDEOS + Enregistrements()[0], local);
            while (client.IsBusy) Thread.Sleep(20);
            client.Dispose();
            Assert.Equal(File.ReadAllBytes(Path.Combine(dossier, "GOPR0001.MP4")), File.ReadAllBytes(local));
        }
    }
}
