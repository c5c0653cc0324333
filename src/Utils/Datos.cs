/*
 * Reads folder names and flags from the application's appSettings once, on first use of the class,
 * and builds absolute paths under the user's roaming application data folder. The parameterless
 * CrearDirectorio creates the whole folder tree on demand and returns its root, while the overload
 * creates one extra subfolder under that root. The deletion helpers catch their own errors, print
 * a console line and report the outcome through their return value, so callers check the result
 * instead of catching. EliminarTemporales removes only the top-level files of the temp folder.
 */
using System;
using System.Configuration;
using System.IO;

namespace ModuloDescargas.Utils
{
    class Datos
    {


        /// <summary>
        /// Boolean.Parse accepts only "True"/"False" text and throws on a missing key; since this
        /// runs in a static initializer, any such error surfaces as a TypeInitializationException
        /// the first time Datos is touched.
        /// </summary>
        public static readonly bool dev = Boolean.Parse(ConfigurationManager.AppSettings["Dev"]);
        public static readonly string version = ConfigurationManager.AppSettings["version"];
        public static readonly string nc = ConfigurationManager.AppSettings["NC"];


        private static readonly string carpetaPrincipal = ConfigurationManager.AppSettings["CarpetaPrincipal"];
        private static readonly string carpetaTemp = ConfigurationManager.AppSettings["CarpetaTemp"];
        private static readonly string carpetaLogs = ConfigurationManager.AppSettings["CarpetaLogs"];
        private static readonly string carpetaDescargas = ConfigurationManager.AppSettings["CarpetaDescargas"];
        private static readonly string carpetaNavegador = ConfigurationManager.AppSettings["CarpetaNavegador"];



        /// <summary>
        /// Path.Combine throws on a null argument, so a missing CarpetaPrincipal key also makes the
        /// class fail to initialise; every other path below is built from this root.
        /// </summary>
        public static readonly string pathPrincipal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), carpetaPrincipal);
        public static readonly string pathTemp = Path.Combine(pathPrincipal, carpetaTemp);
        public static readonly string pathLogs = Path.Combine(pathPrincipal, carpetaLogs);
        public static readonly string pathDescargas = Path.Combine(pathPrincipal, carpetaDescargas);
        public static readonly string pathNavegador = Path.Combine(pathPrincipal, carpetaNavegador);
        /// <summary>
        /// Unlike the other subfolders, the summaries folder name is fixed here, not read from
        /// configuration.
        /// </summary>
        public static readonly string pathResumenes = Path.Combine(pathPrincipal, "Resumenes");



        public static readonly char separador = Path.DirectorySeparatorChar;



        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders, and the Exists checks
        /// make repeated calls harmless. Only DirectoryNotFoundException is caught and rethrown as
        /// a plain Exception with the same message, while permission and other IO errors propagate
        /// unchanged.
        /// </summary>
        public static string CrearDirectorio()
        {
            try
            {
                string pathDirectorio = pathPrincipal;

                if (!Directory.Exists(pathPrincipal))
                {
                    Directory.CreateDirectory(pathPrincipal);
                }

                if (!Directory.Exists(pathTemp))
                {
                    Directory.CreateDirectory(pathTemp);
                }

                if (!Directory.Exists(pathLogs))
                {
                    Directory.CreateDirectory(pathLogs);
                }

                if (!Directory.Exists(pathDescargas))
                {
                    Directory.CreateDirectory(pathDescargas);
                }

                if (!Directory.Exists(pathNavegador))
                {
                    Directory.CreateDirectory(pathNavegador);
                }
                if (!Directory.Exists(pathResumenes))
                {
                    Directory.CreateDirectory(pathResumenes);
                }

                return pathDirectorio;
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// The argument is combined with the root, so CrearDirectorio("X") creates and returns
        /// pathPrincipal plus "X". An absolute argument is returned by Path.Combine as is, so the
        /// folder is created there instead.
        /// </summary>
        public static string CrearDirectorio(string path)
        {
            try
            {
                string pathDirectorio = Path.Combine(pathPrincipal, path);

                if (!Directory.Exists(pathDirectorio))
                {
                    Directory.CreateDirectory(pathDirectorio);
                }
                return pathDirectorio;
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Metodo para eliminar una carpeta sólo si esta vacia.
        /// </summary>
        /// <param name="path">Ruta de la carpeta a eliminar</param>
        /// <returns>Retorna true si se eliminó</returns>
        public static bool EliminarCarpeta(string path)
        {

            try
            {
                // Only files are counted. A folder holding just subfolders passes this test, and
                // the non-recursive Directory.Delete then throws, which the catch turns into
                // false.
                if (Directory.Exists(path) && Directory.GetFiles(path).Length == 0)
                {
                    Directory.Delete(path);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                Console.WriteLine("Error al eliminar la carpeta: " + path);
                return false;
            }
        }



        /// <summary>
        /// Metodo para eliminar un archivo sólo por ruta.
        /// </summary>
        /// <param name="path">Ruta del archivo a eliminar</param>
        /// <returns>Retorna true si se eliminó</returns>
        public static bool EliminarArchivo(string path)
        {

            try
            {
                // File.Delete does not throw when the file is already absent, so true also means
                // there was nothing to delete. A null or malformed path lands in the catch and
                // yields false.
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("Error al eliminar la archivo: " + path);
                return false;
            }
        }
        /// <summary>
        /// Metodo para eliminar el contenido de la carpeta temporal (dentro de appdata)
        /// </summary>
        public static void EliminarTemporales()
        {

            try
            {
                // An empty or missing temp folder is skipped. If one file cannot be deleted, the
                // exception ends the loop and any files after it stay in place.
                if (Directory.Exists(Datos.pathTemp) && Directory.GetFiles(Datos.pathTemp).Length != 0)
                {

                    foreach (var file in Directory.GetFiles(Datos.pathTemp, "*.*"))
                    {
                        File.Delete(file);
                    }
                }

            }

            catch (Exception)
            {

                Console.WriteLine("Error al eliminar el contenido de la carpeta: " + Datos.pathTemp);
            }
        }



    }
}
