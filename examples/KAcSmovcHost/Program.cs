// Plays the COM client's part (the Delphi DataSnap client): dotnet run -- HOST PORT USER
using System;

using KAcSmovcBD;

namespace KAcSmovcHost
{
    class Program
    {
        static void Main(string[] args)
        {
            KAcSmovc servidor = new KAcSmovc();
            // args[0] is the host and args[1] the port; no argument is checked, so fewer than
            // three arguments throws before any call is made.
            servidor.Set_Appserver(args[0], args[1]);

            object data_out;
            string txtError;
            int retorno = servidor.ProgramLogin(new object[] { args[2] }, out data_out, out txtError);
            Console.WriteLine("ProgramLogin: " + retorno + " " + txtError);
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());

            int errorCount, recsOut;
            object ownerData = null;
            // Params starts as DBNull.Value, the same value the tests pass for an empty parameter
            // list.
            object parametros = DBNull.Value;
            servidor.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" } }, 0, out errorCount, ref ownerData);
            object[] filas = (object[])servidor.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + String.Join(", ", (object[])filas[0]));

            servidor.Dispose();
        }
    }
}
