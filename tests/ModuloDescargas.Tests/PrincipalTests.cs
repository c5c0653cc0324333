/*
 * Checks that PrincipalController reads groups and companies from the shared test server and
 * reports each company's flag.
 */
using ModuloDescargas.Controllers;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    [Collection("Servidor")]
    public class PrincipalTests
    {
        public PrincipalTests(ServidorFixture fixture)
        {
            fixture.ApuntarAlServidor();
        }

        [Fact]
        public async Task ObtenerGrupos_ReuneLasEmpresasBajoSuGrupo()
        {
            var grupos = await new PrincipalController().ObtenerGrupos();
            // Two groups in this order, with companies 1 and 2 under Grupo Norte. Company 2 is not
            // actualizado, matching VerificarEmpresa(2) returning false below.
            Assert.Equal(new[] { "Grupo Norte", "Grupo Sur" }, grupos.Select(g => g.nombre));
            Assert.Equal(new[] { 1, 2 }, grupos[0].empresas.Select(e => e.id));
            Assert.False(grupos[0].empresas[1].actualizado);
            Assert.Equal("AAA010101AAA", grupos[0].empresas[0].rfc);
        }

        [Fact]
        public async Task VerificarEmpresa_DaLaBanderaDeCadaEmpresa()
        {
            var controller = new PrincipalController();
            Assert.True(await controller.VerificarEmpresa(1));
            Assert.False(await controller.VerificarEmpresa(2));
        }
    }
}
