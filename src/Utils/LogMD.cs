/*
 * Appends timestamped entries to a per-day log file in the logs folder, doing the write on a
 * thread-pool task so callers can await it. Write failures are printed to the console and never
 * reach the caller. Stack-trace helpers return method names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ModuloDescargas.Utils
{
    class LogMD
    {

        /// <summary>
        /// An entry looks like "[time] [origen] : msg" on one line followed by detalle on the next.
        /// The origen part is omitted when empty, and an empty detalle still leaves a blank line.
        /// </summary>
        public static async Task AgregarMsg(string msg, string detalle = "", string origen = "")
        {

            try
            {
                await Task.Run(() =>
                {
                    string text = "";

                    text += "[" + DateTime.Now.ToString() + "] ";

                    if (!string.IsNullOrEmpty(origen))
                    {
                        text += "["+origen+"] : ";
                    }

                    text += msg + Environment.NewLine;
                    text += detalle + Environment.NewLine;

                    StreamWriter streamWriter = new StreamWriter(VerificarArchivo(), true);
                    streamWriter.Write(text);
                    streamWriter.Close();
                });


            }
            catch (Exception ex)
            {
                Console.WriteLine("Problema al escribir el log -> " + ex);
            }

        }

        private static string VerificarArchivo()
        {
            // The date in the name makes the log roll over at midnight. The month is written as a
            // name in the current culture.
            string fileName = "MD Log " + DateTime.Now.ToString("dd-MMMM-yyyy") + ".log";
            return Datos.pathLogs + Datos.separador + fileName;
        }




        private static string ObtenerNombreMetodo()
        {
            // Skipping two frames makes frame 0 the caller of this method's caller.
            var st = new StackTrace(2);
            var sf = st.GetFrame(0);

            var currentMethodName = sf.GetMethod();
            if (currentMethodName == null)
                throw new InvalidProgramException();

            return sf.GetMethod().Name + " - " + currentMethodName.Name;
        }



        public static string ObtenerNombreMetodoActual()
        {
            // Frame 1 is the method that called this one.
            return new StackTrace().GetFrame(1).GetMethod().Name;
        }


    }
}
