/*
 * Drives KAcSmovc against a KactusAppServer process that each test starts through ServidorKactus.
 * Each test checks the return codes, the out and ref values, and the COMException raised on
 * failure. Conectar sets the address with Set_Appserver and then calls ProgramLogin with the user
 * as the only element. The server admits only the users given to its constructor and keeps rows
 * only in its own process. The restart test starts a new process on the same port to test a
 * KAcSmovc that is already connected. PerderLaRespuesta puts RedIntermedia between client and
 * server so that replies are dropped after the server has acted.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;

using Xunit;

namespace KAcSmovcBD.Tests
{
    // Each test calls KAcSmovc as the Delphi COM client does, against the stand-in server.
    public class KAcSmovcTests
    {
        /// <summary>
        /// Returns the object even when login fails, so callers can inspect retorno and txtError
        /// themselves.
        /// </summary>
        static KAcSmovc Conectar(int puerto, string usuario, out int retorno, out object data_out, out string txtError)
        {
            KAcSmovc kactus = new KAcSmovc();
            kactus.Set_Appserver("localhost", puerto.ToString());
            retorno = kactus.ProgramLogin(new object[] { usuario }, out data_out, out txtError);
            return kactus;
        }

        /// <summary>
        /// Each test server admits "ana", so this overload also asserts that the login succeeded.
        /// </summary>
        static KAcSmovc Conectar(ServidorKactus servidor)
        {
            KAcSmovc kactus = Conectar(servidor.Puerto, "ana", out int retorno, out _, out _);
            Assert.Equal(0, retorno);
            return kactus;
        }

        [Fact]
        public void ProgramLogin_AdmiteSoloUsuariosDelServidor()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");

            Conectar(servidor.Puerto, "ana", out int retorno, out object data_out, out string txtError);
            Assert.Equal(0, retorno);
            Assert.Equal(new object[] { "ana" }, (object[])data_out);

            Conectar(servidor.Puerto, "luis", out retorno, out _, out txtError);
            Assert.Equal(1, retorno);
            Assert.Equal("El usuario luis no tiene acceso al servidor", txtError);

            // A port that was just released and has nothing listening; the test expects retorno 0
            // with the failure reported only through txtError, which names the net.tcp address.
            int sinServidor = ServidorKactus.PuertoLibre();
            Conectar(sinServidor, "ana", out retorno, out _, out txtError);
            Assert.Equal(0, retorno);
            Assert.Contains("net.tcp://localhost:" + sinServidor, txtError);
        }

        [Fact]
        public void BuscarFechaServidor_DaElRelojDelServidor()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");

            DateTime fecha = Conectar(servidor).BuscarFechaServidor();

            // Both clocks are read with DateTime.Now on the same machine, so one minute either way
            // covers call latency.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_DevuelveLosValores()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);

            Assert.Equal(2, kactus.Generic(new object[] { 7, "uno" }, out object pDataOUT));
            Assert.Equal(new object[] { 7, "uno" }, (object[])pDataOUT);

            // The server echoes its input and returns its length, so the expected 1 and { "" }
            // mean DBNull.Value travels as a one-element array holding an empty string.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out pDataOUT));
            Assert.Equal(new object[] { "" }, (object[])pDataOUT);
        }

        [Fact]
        public void Procesar_UsaLaEmpresaAsignada()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);

            // The company is kept in the server's per-session instance, so Procesar must run on
            // the same session to put "EMP01" in front of "NOMINA".
            kactus.AsignaEmpresa(new object[] { "EMP01" });

            Assert.Equal(0, kactus.Procesar(new object[] { "NOMINA" }, out object pDataOut, out string pStError));
            Assert.Equal(new object[] { "EMP01", "NOMINA" }, (object[])pDataOut);
            Assert.Equal("", pStError);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaSentenciaOElError()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);

            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out object pDataOUT, out string pStError));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])pDataOUT);

            // An empty statement gives return code 1 and the error text, with no data.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out pDataOUT, out pStError));
            Assert.Equal("La sentencia SQL esta vacia", pStError);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // Not disposed with using, because Dispose must run before Salida is read: it waits
            // for the process to exit and its output to drain, so the line "ActualizarSalidas
            // [NOM001]" is certain to be captured.
            ServidorKactus servidor = new ServidorKactus("ana");

            Conectar(servidor).ActualizarSalidas("NOM001");
            servidor.Dispose();

            Assert.Contains("ActualizarSalidas [NOM001]", servidor.Salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_YGenerarRMT()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);

            // Each path is "/kactus/programas/" plus the code, "?" and the parameters, so "NOM001"
            // with "e=1" gives "/kactus/programas/NOM001?e=1".
            kactus.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "e=1", "A", "ana", out object pDataOUT);
            Assert.Equal(new object[] { "/kactus/programas/NOM001?e=1", "/kactus/programas/NOM002?e=1" }, (object[])pDataOUT);

            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void Proveedores_EscribenYLeenFilas()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);
            object ownerData = null;

            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The server returns null for this call; the test expects DBNull.Value back.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("EMPLEADOS", delta, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parametros = DBNull.Value;
            object filas = kactus.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(delta, filas);
            Assert.Equal(2, recsOut);
            // A DBNull.Value Params is expected back as an empty string.
            Assert.Equal("", parametros);

            // Provider names are joined with commas, and only EMPLEADOS exists here.
            Assert.Equal("EMPLEADOS", kactus.AS_GetProviderNames());
            // The server answers AS_GetParams with the row count of the provider: 2 after the two
            // rows above.
            Assert.Equal(2, kactus.AS_GetParams("EMPLEADOS", ref ownerData));
            // The first row whose first column equals the key is returned, so key 2 gives { 2,
            // "Luis" }.
            Assert.Equal(new object[] { 2, "Luis" }, kactus.AS_RowRequest("EMPLEADOS", 2, 0, ref ownerData));
            Assert.Equal(new object[] { "x" }, kactus.AS_DataRequest("EMPLEADOS", new object[] { "x" }));

            // AS_Execute removes the rows whose first column equals Params and writes the number
            // removed back into Params: key 1 removes one row, which leaves one.
            parametros = 1;
            kactus.AS_Execute("EMPLEADOS", "", ref parametros, ref ownerData);
            Assert.Equal(1, parametros);
            Assert.Equal(1, kactus.AS_GetParams("EMPLEADOS", ref ownerData));
        }

        [Fact]
        public void TrasReiniciarElServidor_VuelveAIngresarYRepiteLaLlamada()
        {
            ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);
            object ownerData = null;
            object parametros = DBNull.Value;

            // The new process has neither a session nor rows. The test expects the call to succeed
            // anyway, with recsOut 0, on the KAcSmovc that connected before the restart.
            servidor.Dispose();
            servidor = new ServidorKactus(servidor.Puerto, "ana");
            kactus.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(0, recsOut);

            servidor.Dispose();
            servidor = new ServidorKactus(servidor.Puerto, "ana");
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));

            // The last server admits only "luis", so the expected COMException carries that
            // server's ProgramLogin rejection text for "ana".
            servidor.Dispose();
            using ServidorKactus sinAna = new ServidorKactus(servidor.Puerto, "luis");
            COMException ex = Assert.Throws<COMException>(() => kactus.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal("El usuario ana no tiene acceso al servidor", ex.Message);
        }

        [Fact]
        public void RespuestaPerdida_NoRepiteLaActualizacionNiLaSentencia()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            object ownerData = null;

            PerderLaRespuesta(servidor, kactus => kactus.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" } }, 0, out _, ref ownerData));
            PerderLaRespuesta(servidor, kactus => kactus.EjecutarSQL(new object[] { "UPDATE T SET N = N + 1" }, out _, out _));

            // Each operation must appear once in the server output: the call reached the server,
            // and it was not sent again after the reply was lost.
            Assert.Single(Regex.Matches(servidor.Salida, "AS_ApplyUpdates "));
            Assert.Single(Regex.Matches(servidor.Salida, "EjecutarSQL "));
        }

        static void PerderLaRespuesta(ServidorKactus servidor, Action<KAcSmovc> llamada)
        {
            using RedIntermedia red = new RedIntermedia(servidor.Puerto);
            // The login goes through the hop before replies are dropped, so its reply still
            // arrives.
            KAcSmovc kactus = Conectar(red.Puerto, "ana", out _, out _, out _);
            // Wait two seconds for the lost reply, not the binding's minute.
            IContextChannel canal = (IContextChannel)typeof(KAcSmovc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            // canal is the private field named com, read by reflection above; the test depends on
            // that name and on the field implementing IContextChannel.
            canal.OperationTimeout = TimeSpan.FromSeconds(2);
            // From here on, requests still reach the server but its replies on the first
            // connection are discarded.
            red.PerderRespuestas = true;

            COMException ex = Assert.Throws<COMException>(() => llamada(kactus));
            // The test expects the timeout to surface as a COMException whose message names
            // TimeoutException.
            Assert.Contains("TimeoutException", ex.Message);
        }

        [Fact]
        public void LlamadaSinIngresar_LanzaElError()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = new KAcSmovc();
            // No ProgramLogin here, so the server rejects the call, and the test expects its
            // message in a COMException.
            kactus.Set_Appserver("localhost", servidor.Puerto.ToString());

            COMException ex = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("No hay una sesion abierta", ex.Message);
        }

        [Fact]
        public void TrasDispose_LaLlamadaFalla()
        {
            using ServidorKactus servidor = new ServidorKactus("ana");
            KAcSmovc kactus = Conectar(servidor);

            kactus.Dispose();

            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => kactus.Generic(new object[] { 1 }, out _));
        }
    }
}
