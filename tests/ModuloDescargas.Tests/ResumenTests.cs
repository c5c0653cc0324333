/*
 * Checks how Resumen tallies load and update results and how ObtenerMsgResumenCompleto words the
 * final text, without any server.
 */
using ModuloDescargas.Models.DTOS;
using ModuloDescargas.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    public class ResumenTests
    {
        [Fact]
        public async Task Resumen_CuentaCargasYActualizacionesYLasNombraEnElTexto()
        {
            // This class is not in the Servidor collection, whose fixture otherwise calls
            // Datos.CrearDirectorio, so it is called here first.
            Datos.CrearDirectorio();
            Resumen resumen = new Resumen("Pruebas");
            // Worked tally: A counts as new, B and D as already present, C and F as errors, and E
            // as an update. That gives 6 processed, 4 correct (A, B, D, E) and 2 errors.
            await resumen.procesarResultadosCarga(new List<MdCompCargaResDto>
            {
                new MdCompCargaResDto("A", true, true, ""),
                new MdCompCargaResDto("B", true, false, ""),
                new MdCompCargaResDto("C", false, true, "roto"),
            });
            await resumen.procesarResultadoCarga(new MdCompCargaResDto("D", true, false, ""));
            await resumen.procesarResultadosActualizacion(new List<MdCompUpdateResDto>
            {
                new MdCompUpdateResDto("E", true, ""),
                new MdCompUpdateResDto("F", "no existe"),
            });
            resumen.tiempo = new Stopwatch();

            Assert.Equal(6, resumen.procesados);
            Assert.Equal(4, resumen.correctos);
            Assert.Equal(1, resumen.nuevos);
            Assert.Equal(2, resumen.yaExistian);
            Assert.Equal(1, resumen.actualizacion);
            Assert.Equal(2, resumen.conError);
            string texto = resumen.ObtenerMsgResumenCompleto();
            Assert.StartsWith("Importación finalizada.", texto);
            Assert.Contains("Se detectaron 6 archivos\nComprobantes nuevos: 1\nComprobantes actualizados: 1\nComprobantes importados previamente: 2\nNo se procesaron correctamente: 2\n", texto);
        }

        [Fact]
        public void ObtenerMsgResumenCompleto_OmiteLasCuentasEnCeroYDiceSiSeDetuvo()
        {
            // With every count at zero, the text ends right after the detected-files line, so zero
            // counts are left out. A stopped operation changes the opening word to detenida.
            Resumen resumen = new Resumen("Pruebas") { tiempo = new Stopwatch(), operacionDetenida = true };
            string texto = resumen.ObtenerMsgResumenCompleto();
            Assert.StartsWith("Importación detenida.", texto);
            Assert.EndsWith("Se detectaron 0 archivos\n", texto);
        }
    }
}
