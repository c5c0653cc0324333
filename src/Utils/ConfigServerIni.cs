/*
 * Moves the server settings between Settings.Default and a one-section ini file. crearIni writes
 * the current values out, and leerIni copies the file's values back into Settings.Default without
 * calling Save. existeIni lets callers choose between the two.
 */
using MadMilkman.Ini;
using ModuloDescargas.Properties;
using System.IO;

namespace ModuloDescargas.Utils
{
    /// <summary>
    /// Keeps the server settings (Host, Puerto, Https) in an ini file under Datos.pathPrincipal.
    /// </summary>
    static class ConfigServerIni
    {
        private const string seccion = "Servidor";
        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        private static readonly string pathIni = Path.Combine(Datos.pathPrincipal, "ConfigServer.ini");

        public static bool existeIni()
        {
            return File.Exists(pathIni);
        }

        public static void crearIni()
        {
            IniFile ini = new IniFile();
            IniSection servidor = ini.Sections.Add(seccion);
            servidor.Keys.Add("Host", Settings.Default.Host);
            servidor.Keys.Add("Puerto", Settings.Default.Puerto);
            // Written as bool.ToString text, True or False, which leerIni turns back into a bool
            // with bool.Parse.
            servidor.Keys.Add("Https", Settings.Default.Https.ToString());
            ini.Save(pathIni);
        }

        public static void leerIni()
        {
            IniFile ini = new IniFile();
            ini.Load(pathIni);
            // A missing Servidor section or key, or an Https value that is neither true nor false,
            // makes the reads below throw instead of falling back to defaults.
            IniSection servidor = ini.Sections[seccion];
            Settings.Default.Host = servidor.Keys["Host"].Value;
            Settings.Default.Puerto = servidor.Keys["Puerto"].Value;
            Settings.Default.Https = bool.Parse(servidor.Keys["Https"].Value);
        }
    }
}
