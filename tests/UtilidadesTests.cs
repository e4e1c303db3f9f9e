/*
 * Each test gets a new class instance from xUnit, so it starts its own Servidor on a free port
 * with an empty Conexiones list and closes it in Dispose. Plugin points uriServer at that server.
 * Each test calls a job and checks three things: the returned bool, which connection details
 * arrived, and the host's last message.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ServidorAsignacion;
using talnoza.SE.ERP.Backend.Contabilidad;
using Xunit;

namespace Contabilidad.Tests
{
    public class UtilidadesTests : IDisposable
    {
        /// <summary>
        /// One-row selections in the JSON array form Selecciones takes. Pairing Departamento with
        /// RelCTaRubros produces the other-entity failure.
        /// </summary>
        const string Rubro = "[{\"TGUID\":\"9C3C193B-7A37-40E2-AB7E-EEEB6299492F\"}]";
        const string Departamento = "[{\"TGUID\":\"2588433F-3037-46B2-80BA-F2D11A95708E\"}]";

        private readonly int puerto = PuertoLibre();
        private readonly Servidor servidor;

        public UtilidadesTests() { servidor = new Servidor(puerto); }

        public void Dispose() { servidor.Detener(); }

        private static int PuertoLibre()
        {
            // Port 0 lets the OS choose a free loopback port. It is released before returning, so
            // the caller can listen on it or leave it unused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        private Utilidades Plugin(string filas, string uriServer = null)
        {
            return new Utilidades { Selecciones = filas, uriServer = uriServer ?? "http://localhost:" + puerto + "/api/" };
        }

        [Theory]
        [InlineData("rubros", Rubro)]
        [InlineData("departamentos", Departamento)]
        public void Trabajo_RelacionaLaCuentaConCadaId(string trabajo, string filas)
        {
            Utilidades plugin = Plugin(filas);
            bool succ = trabajo == "rubros" ? plugin.RelCTaRubros(101, "5,6") : plugin.ReclCtaDepartamentos(101, "5,6");

            Assert.True(succ);
            // With pk_contable 101 and ids "5,6", two details arrive in order. Each number element
            // prints as its raw text, giving "101:5" and "101:6".
            Assert.Equal(new[] { "101:5", "101:6" }, servidor.Conexiones.Select(c => c.GetProperty("pk_contable") + ":" + c.GetProperty("pk_relacionado")));
            Assert.Equal("Un mensaje de correcto uso del plugin.", plugin.UltimoMensaje);
        }

        [Theory]
        [InlineData(null, "No se han encontrado selecciones realizadas por el usuario en la hoja 'Control de plugin'")]
        [InlineData(Departamento, "El número de durante la selección parece no pertenecer a productos")]
        public void Seleccion_SinFilasODeOtraEntidad_Falla(string filas, string mensaje)
        {
            Utilidades plugin = Plugin(filas);

            Assert.False(plugin.RelCTaRubros(101, "5"));
            Assert.Contains(mensaje, plugin.UltimoMensaje);
            Assert.Empty(servidor.Conexiones);
        }

        [Fact]
        public void PkContableMenosUno_AceptaOtraEntidad()
        {
            // With pk_contable -1, a department row is accepted by the rubros job, and the single
            // id "5" sends one detail.
            Assert.True(Plugin(Departamento).RelCTaRubros(-1, "5"));
            Assert.Single(servidor.Conexiones);
        }

        [Fact]
        public void IdNoNumerico_Falla()
        {
            // "x" fails int.Parse while the list is built, so even the valid "5" is never sent.
            Assert.False(Plugin(Rubro).RelCTaRubros(101, "5,x"));
            Assert.Empty(servidor.Conexiones);
        }

        [Theory]
        [InlineData(false, "Error al conectar al servidor de asignación de cuentas contables a departamentos, revise las propiedades del plugin.")]
        [InlineData(true, "Error al relacionar la cuenta contable con los departamentos, base de datos.")]
        public void Servidor_SinConexionOConError_Falla(bool alcanzable, string mensaje)
        {
            // Alcanzable: el servidor corre pero la ruta no existe y contesta 404
            Utilidades plugin = Plugin(Departamento, alcanzable ? "http://localhost:" + puerto + "/otra/" : "http://localhost:" + PuertoLibre() + "/api/");

            Assert.False(plugin.ReclCtaDepartamentos(101, "5"));
            Assert.EndsWith(mensaje, plugin.UltimoMensaje);
        }
    }
}
