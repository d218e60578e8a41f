using AlveRen.Extensions;
using MilkRoadModel;
using System.Configuration;
using System.Windows;

namespace MilkRoadDesktop
{
    public partial class App : Application
    {
        /// <summary>Cultura, servicio web desde App.config y la ventana principal con el inicio de sesión.</summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Helpers.SetCulture();
            DataConec.UrlWebService = ConfigurationManager.AppSettings["UrlWebService"] ?? DataConec.UrlWebService;
            DataConec.SetConexion();
            new MainWindow().Show();
        }
    }
}
