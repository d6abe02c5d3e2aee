using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRecotBD.Tests
{
    /// <summary>Each test gets a KNmRecot connected to the shared stand-in.</summary>
    public class KNmRecotTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;
        private readonly KNmRecot recot;
        /// <summary>
        /// Passed by ref as OwnerData to every AS_ call; these tests never assign it.
        /// </summary>
        private object owner;

        public KNmRecotTests(Servidor servidor)
        {
            this.servidor = servidor;
            // Nuevo only calls Set_Appserver and does not log in, which lets
            // LlamadaAntesDeProgramLogin see a session without a user.
            recot = servidor.Nuevo();
        }

        private KNmRecot Ingresar()
        {
            object datos;
            string error;
            Assert.Equal(0, recot.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return recot;
        }

        private object[] Sql(params object[] datos)
        {
            object filas;
            string error;
            Assert.Equal(0, recot.EjecutarSQL(datos, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElTextoDeError()
        {
            object datos;
            string error;
            // A wrong password returns 1 with the server's text, and the same object can still log
            // in afterwards.
            Assert.Equal(1, recot.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no validos: ana", error);
            Assert.Equal(0, recot.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void AS_ApplyUpdates_Y_AS_GetRecords_DevuelvenLasFilasEnviadas()
        {
            Ingresar();
            Sql("CREATE TABLE registros(id, nombre)");
            int errores;
            object[] delta = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Assert.Equal(DBNull.Value, recot.AS_ApplyUpdates("registros", delta, 0, out errores, ref owner));
            int filas;
            object parametros = DBNull.Value;
            object registros = recot.AS_GetRecords("registros", -1, out filas, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, registros);
            Assert.Equal(2, filas);
            // Params sent as DBNull.Value comes back as "".
            Assert.Equal("", parametros);
            // A single value as Params is bound to the one ? mark: id = 2 selects "dos".
            parametros = 2;
            registros = recot.AS_GetRecords("registros", -1, out filas, 0, "SELECT nombre FROM registros WHERE id = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "dos" } }, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoCadenaVacia()
        {
            Assert.Equal(new object[] { "" }, Ingresar().AS_DataRequest("registros", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_NombraLaTabla()
        {
            Ingresar();
            Sql("CREATE TABLE proveedores(id)");
            Assert.Contains("proveedores", ((string)recot.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            Ingresar();
            Sql("CREATE TABLE parametros(codigo, valor)");
            Assert.Equal(new object[] { "codigo", "valor" }, recot.AS_GetParams("parametros", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Ingresar();
            Sql("CREATE TABLE filas(id, nombre)");
            Sql("INSERT INTO filas VALUES (1, 'uno'), (2, 'dos')");
            Assert.Equal(new object[] { 2L, "dos" }, recot.AS_RowRequest("filas", 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_EjecutaConSusParametros()
        {
            Ingresar();
            Sql("CREATE TABLE ejecutar(id, nombre)");
            object parametros = new object[] { 7, "siete" };
            recot.AS_Execute("ejecutar", "INSERT INTO ejecutar VALUES (?, ?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, Sql("SELECT * FROM ejecutar"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElErrorDeLaBase()
        {
            Ingresar();
            // The ? is bound to 2, giving 2 + 1 = 3L, and the NULL column comes back as null.
            Assert.Equal(new object[] { new object[] { 3L, null } }, Sql("SELECT ? + 1, NULL", 2));
            object filas;
            string error;
            Assert.Equal(1, recot.EjecutarSQL(new object[] { "SELEC 1" }, out filas, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AsignaEmpresa_SeVeEnGeneric()
        {
            Ingresar();
            recot.AsignaEmpresa(new object[] { "E01" });
            object datos;
            // Generic returns the count of inputs (1), and its output is the user, then the
            // company, then the inputs.
            Assert.Equal(1, recot.Generic(new object[] { "a" }, out datos));
            Assert.Equal(new object[] { "ana", "E01", "a" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLoQueCalculaElServidor()
        {
            Assert.Equal(3, Ingresar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ActualizarSalidas_SeVeEnSalidas()
        {
            Ingresar();
            recot.ActualizarSalidas("P1");
            // Contains is used rather than an exact match because the salidas table lives as long
            // as the server process.
            Assert.Contains(new object[] { "P1", "ana" }, Sql("SELECT * FROM salidas"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutasEnOrden()
        {
            Ingresar();
            Sql("INSERT INTO programas VALUES (?, ?)", "P7", "/ruta/p7");
            object rutas;
            recot.BuscarPathProgramaArreglo(new object[] { "NO", "P7" }, "", "", "", out rutas);
            // Codes with no row give null in their own position, so the order of the input is
            // kept.
            Assert.Equal(new object[] { null, "/ruta/p7" }, rutas);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            recot.Dispose();
            // Once the object is disposed, further calls fail with a COMException.
            Assert.Throws<COMException>(() => recot.GenerarRMT(new object[] { 1 }));
            // A fresh stand-in, so that no later test connects while this session closes.
            servidor.Reiniciar("ana=clave");
        }

        [Fact]
        public void LlamadaAntesDeProgramLogin_DaElTextoDelServidor()
        {
            // The fault text thrown by the server becomes the COMException message unchanged.
            Assert.Equal("Debe ingresar con ProgramLogin antes de usar el servidor", Assert.Throws<COMException>(() => recot.GenerarRMT(new object[] { 1 })).Message);
        }

        [Fact]
        public void AS_DataRequest_ConDatoQueNoEsArreglo_DaInvalidCastException()
        {
            Ingresar();
            // An int as Data gives InvalidCastException rather than COMException.
            Assert.Throws<InvalidCastException>(() => recot.AS_DataRequest("registros", 5));
        }
    }
}
