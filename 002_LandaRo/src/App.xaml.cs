using System.Windows;
using LandaRo.Properties;

namespace LandaRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Ouvre la galerie des webcams, construite à partir des paramètres enregistrés, en mode
        /// paramétrage, les deux webcams actives.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Settings parametres = Settings.Default;
            new Window
            {
                Title = "LandaRo",
                Content = new WebcamGal(0, 1, parametres.RecMode, 500000, 0, 3, parametres.numwebcamdefault, parametres.numwebcamdefault1, parametres.numparametrewebcam, parametres.numparametrewebcam1)
            }.Show();
        }
    }
}
