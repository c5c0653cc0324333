/*
 * Tests bulk import of CFDI XML files from a folder into the shared test server.
 * ObtenerPathArchivos collects the paths, and ImportarArchivosAsync sends them and returns a
 * Resumen with counts and the path of a written summary file. ImportacionService's Verificar and
 * Actualizar are also checked against a port with nothing listening. Tests that change
 * Settings.Default.numImportar or Puerto set them back, so other classes in the collection keep
 * the values they expect.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Properties;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    [Collection("Servidor")]
    public class ImportacionTests
    {
        private readonly ServidorFixture fixture;
        private readonly Empresa empresa = new Empresa(3, "Distribuidora del Sur", "CCC030303CCC", true);
        /// <summary>
        /// One progress reporter is shared by the calls in a test; its reports are never checked.
        /// </summary>
        private readonly BarraProgreso barra = new BarraProgreso(new Progress<InfoProgreso>());

        public ImportacionTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
            fixture.ApuntarAlServidor();
        }

        [Fact]
        public async Task ObtnerPathArchivos_EncuentraLosXmlTambienEnSubcarpetas()
        {
            string carpeta = ServidorFixture.CarpetaTemporal();
            // Only .xml files count, subfolders included, so a.pdf is skipped. The names are
            // sorted before comparing because no listing order is asserted.
            Directory.CreateDirectory(Path.Combine(carpeta, "sub"));
            File.WriteAllText(Path.Combine(carpeta, "a.xml"), "");
            File.WriteAllText(Path.Combine(carpeta, "a.pdf"), "");
            File.WriteAllText(Path.Combine(carpeta, "sub", "b.xml"), "");
            var archivos = await new ImportacionMasivaController(empresa, barra).ObtenerPathArchivos(carpeta);
            Assert.Equal(new[] { "a.xml", "b.xml" }, archivos.Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public async Task ImportarArchivosAsync_CuentaNuevosRepetidosYErroresEntreLotes()
        {
            // Batches of two make five files span several batches, so the totals must carry across
            // them; 20 is restored at the end.
            Settings.Default.numImportar = 2;
            string carpeta = ServidorFixture.CarpetaTemporal();
            Directory.CreateDirectory(Path.Combine(carpeta, "sub"));
            string repetido = Guid.NewGuid().ToString().ToUpper();
            // uno.xml and copia.xml share a UUID, so one of them is found already imported, and
            // roto.xml is cut-off XML and becomes the one error. Expected tally: 5 processed = 3
            // new + 1 already present + 1 error.
            File.WriteAllText(Path.Combine(carpeta, "uno.xml"), ServidorFixture.Cfdi(repetido));
            File.WriteAllText(Path.Combine(carpeta, "dos.xml"), ServidorFixture.Cfdi(Guid.NewGuid().ToString()));
            File.WriteAllText(Path.Combine(carpeta, "sub", "tres.xml"), ServidorFixture.Cfdi(Guid.NewGuid().ToString()));
            File.WriteAllText(Path.Combine(carpeta, "copia.xml"), ServidorFixture.Cfdi(repetido));
            File.WriteAllText(Path.Combine(carpeta, "roto.xml"), "<cfdi:Comprobante");
            var controller = new ImportacionMasivaController(empresa, barra);

            Resumen resumen = await controller.ImportarArchivosAsync(await controller.ObtenerPathArchivos(carpeta), carpeta, CancellationToken.None);

            Assert.Equal(5, resumen.procesados);
            Assert.Equal(3, resumen.nuevos);
            Assert.Equal(1, resumen.yaExistian);
            Assert.Equal(1, resumen.conError);
            Assert.False(resumen.operacionDetenida);
            string texto = File.ReadAllText(resumen.pathResumen);
            // The summary file names the failed file without its extension and repeats the
            // already-present count.
            Assert.Contains("No se importo: roto", texto);
            Assert.Contains("Comprobantes importados previamente: 1", texto);
            Settings.Default.numImportar = 20;
        }

        [Fact]
        public async Task ImportarArchivosAsync_ExtensionEnMayusculas_SeImportaSinTomarElXmlComoPdf()
        {
            string carpeta = ServidorFixture.CarpetaTemporal();
            string uuid = Guid.NewGuid().ToString().ToUpper();
            // An uppercase .XML extension must still be found and imported as XML. The server's
            // pdfs entry for this UUID must stay null, and the broken file is reported with the
            // XML error text.
            File.WriteAllText(Path.Combine(carpeta, "F1.XML"), ServidorFixture.Cfdi(uuid));
            File.WriteAllText(Path.Combine(carpeta, "ROTO.XML"), "<cfdi:Comprobante");
            var controller = new ImportacionMasivaController(empresa, barra);

            Resumen resumen = await controller.ImportarArchivosAsync(await controller.ObtenerPathArchivos(carpeta), carpeta, CancellationToken.None);

            Assert.Equal(1, resumen.nuevos);
            Assert.Null(fixture.servidor.pdfs[uuid]);
            Assert.Contains("No se importo: ROTO El XML", File.ReadAllText(resumen.pathResumen));
        }

        [Fact]
        public async Task ImportarArchivosAsync_Cancelada_SeMarcaDetenida()
        {
            string carpeta = ServidorFixture.CarpetaTemporal();
            File.WriteAllText(Path.Combine(carpeta, "uno.xml"), ServidorFixture.Cfdi(Guid.NewGuid().ToString()));
            var controller = new ImportacionMasivaController(empresa, barra);
            // A token that is already cancelled stops the import before any file is processed, and
            // the Resumen is marked as stopped.
            Resumen resumen = await controller.ImportarArchivosAsync(await controller.ObtenerPathArchivos(carpeta), carpeta, new CancellationToken(true));
            Assert.True(resumen.operacionDetenida);
            Assert.Equal(0, resumen.procesados);
        }

        [Fact]
        public async Task ServidorCaido_VerificarYActualizarDanUnErrorPorComprobante()
        {
            // The service is built while Settings point at a port with nothing listening, and the
            // settings are restored at once for later tests. The asserts still expect this
            // service's calls to fail.
            Settings.Default.Puerto = ServidorFixture.PuertoLibre().ToString();
            var service = new ImportacionService(empresa);
            fixture.ApuntarAlServidor();
            Resumen resumen = new Resumen(empresa.rfc);

            // Three UUIDs yield three unverified results in the same order. Two invoices yield two
            // incomplete updates, and each failed update adds one to resumen.conError.
            var verificados = await service.Verificar(new List<string> { "U1", "U2", "U3" }, barra);
            var actualizados = await service.Actualizar(new List<Comprobante> { new Comprobante { folioFiscal = "U1" }, new Comprobante { folioFiscal = "U2" } }, barra, resumen);

            Assert.Equal(new[] { "U1", "U2", "U3" }, verificados.Select(v => v.uuid));
            Assert.All(verificados, v => Assert.False(v.verificado));
            Assert.Equal(new[] { "U1", "U2" }, actualizados.Select(a => a.uuid));
            Assert.All(actualizados, a => Assert.False(a.completado));
            Assert.Equal(2, resumen.conError);
        }
    }
}
