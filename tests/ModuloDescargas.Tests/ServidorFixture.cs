/*
 * Runs one Servidor for every test class in the Servidor collection and points Settings.Default at
 * it. It also supplies free ports, unique temporary folders and minimal CFDI documents for the
 * tests. Test parallelization is disabled for the assembly because all tests share
 * Settings.Default.
 */
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using ServidorRest;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModuloDescargas.Tests
{
    /// <summary>
    /// Starts the stand-in server on a free port and points the program's settings at it.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly Servidor servidor = new Servidor();
        /// <summary>
        /// Chosen when the field initializer runs, before the constructor starts the server on it.
        /// </summary>
        public readonly string Puerto = PuertoLibre().ToString();

        public ServidorFixture()
        {
            Datos.CrearDirectorio();
            servidor.Iniciar(int.Parse(Puerto));
            ApuntarAlServidor();
        }

        /// <summary>
        /// Tests that redirect Settings to a dead port call this to restore localhost, this port
        /// and plain HTTP.
        /// </summary>
        public void ApuntarAlServidor()
        {
            Settings.Default.Host = "localhost";
            Settings.Default.Puerto = Puerto;
            Settings.Default.Https = false;
        }

        public static int PuertoLibre()
        {
            // Binding port 0 lets the system pick a free loopback port. It is released right away,
            // so it is free at that moment but not reserved; tests also use it as a port with
            // nothing listening.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        public static string CarpetaTemporal()
        {
            // A new GUID per call keeps each test's folder separate from every other.
            string carpeta = Path.Combine(Path.GetTempPath(), "md-pruebas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        public static string Cfdi(string uuid)
        {
            // Only the root and the TimbreFiscalDigital UUID are present. The uuid is inserted as
            // given, case included.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\">"
                + "<cfdi:Complemento><tfd:TimbreFiscalDigital UUID=\"" + uuid + "\"/></cfdi:Complemento></cfdi:Comprobante>";
        }

        public void Dispose()
        {
            servidor.Detener();
        }
    }

    /// <summary>
    /// Lets the classes marked with Collection("Servidor") share one ServidorFixture, created once
    /// and disposed after they all finish.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture>
    {
    }
}
