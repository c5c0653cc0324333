/*
 * Starts the program: sets up Windows Forms rendering, calls Datos.CrearDirectorio and then the
 * server configuration check, then runs the login window until it closes.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Utils;
using ModuloDescargas.Views;
using System;
using System.Windows.Forms;

namespace ModuloDescargas
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Datos.CrearDirectorio();
            new ConfiguracionServidorController().VerificarConfiguracion();
            Application.Run(new LoginView());
        }
    }
}
