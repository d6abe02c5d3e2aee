using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmRecotBD.Tests
{
    /// <summary>These tests restart or stop their own stand-in server.</summary>
    public class ReconexionTests : IClassFixture<Servidor>
    {
        private const string Mensaje = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly Servidor servidor;
        private object owner;

        public ReconexionTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void TrasReiniciar_ReconectanLosQueReintentanYLosDemasDanElMensajeFijo()
        {
            KNmRecot registros = servidor.Conectar(), cambios = servidor.Conectar(), sql = servidor.Conectar();
            KNmRecot nombres = servidor.Conectar(), fecha = servidor.Conectar();
            // Reads the private com field by reflection to keep the channel from before the
            // restart.
            ICommunicationObject anterior = (ICommunicationObject)typeof(KNmRecot).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(registros);
            servidor.Reiniciar("ana=clave");
            int filas;
            object parametros = "";
            Assert.Equal(new object[0], registros.AS_GetRecords("programas", -1, out filas, 0, "", ref parametros, ref owner));
            // The reconnecting call must have closed the old channel.
            Assert.Equal(CommunicationState.Closed, anterior.State);
            int errores;
            Assert.Equal(System.DBNull.Value, cambios.AS_ApplyUpdates("programas", new object[] { new object[] { "P1", "/p1" } }, 0, out errores, ref owner));
            object datos;
            string error;
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("System.TimeoutException" + Mensaje, Assert.Throws<COMException>(() => nombres.AS_GetProviderNames()).Message);
            // Unlike the message from AS_GetProviderNames, this message has two spaces between the
            // exception name and the text.
            Assert.Equal("System.TimeoutException  " + Mensaje, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void TrasReiniciarSinLaCuenta_ElReintentoDaElErrorDeIngreso()
        {
            servidor.Reiniciar("ana=clave", "beto=dos");
            KNmRecot recot = servidor.Conectar("beto", "dos");
            servidor.Reiniciar("ana=clave");
            object datos;
            string error;
            COMException ex = Assert.Throws<COMException>(() => recot.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // beto is missing from the restarted server's accounts, so the retried login surfaces
            // the login error text.
            Assert.Equal("Usuario o clave no validos: beto", ex.Message);
        }

        [Fact]
        public void ProgramLogin_ConElServidorDetenido_DevuelveCeroYElTextoDelCanal()
        {
            KNmRecot recot = servidor.Conectar();
            servidor.Detener();
            object datos;
            string error;
            int salida;
            try
            {
                salida = recot.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error);
            }
            finally
            {
                // Restarting in finally leaves a running server for later tests, even if
                // ProgramLogin throws.
                servidor.Reiniciar("ana=clave");
            }
            // With the server stopped, login still returns 0, sets datos to 0 and puts the
            // channel's text in error.
            Assert.Equal(0, salida);
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
