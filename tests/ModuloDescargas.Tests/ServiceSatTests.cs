/*
 * Checks the date lists that ServiceSatWebScrapingImpl offers for searches; these tests never
 * start a browser.
 */
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    public class ServiceSatTests
    {
        private readonly ServiceSatWebScrapingImpl service = new ServiceSatWebScrapingImpl(new BarraProgreso(new Progress<InfoProgreso>()));

        [Fact]
        public async Task ListasDeFecha_AniosDesde2011MesesYDiasDelMes()
        {
            var anios = await service.ObtenerAnios();
            Assert.Equal("2011", anios.First());
            Assert.Equal(DateTime.Now.Year.ToString(), anios.Last());
            // Years run from 2011 to the current year inclusive. For example, 2011..2024 gives
            // 2024 - 2010 = 14 entries.
            Assert.Equal(DateTime.Now.Year - 2010, anios.Count);
            Assert.Equal(Enumerable.Range(1, 12).Select(m => m.ToString()), await service.ObtenerMeses());
            // February 2024 is a leap month, so the list starts with an empty entry and ends at
            // 29.
            var dias = await service.ObtenerDias(2, 2024);
            Assert.Equal("", dias[0]);
            Assert.Equal("29", dias.Last());
        }
    }
}
