/*
 * Declares the COM-visible contract implemented by KAcSmovc; array data travels as plain object so
 * COM callers can pass variants, and the implementation casts it to object[] before calling the
 * WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcSmovcBD
{
    [ComVisible(true)]
    [Guid("0590A182-eee9-4f0a-9278-070ff5330bd5")]
    public interface IKAcSmovc
    {
        void Set_Appserver(String pStServidor, String pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Returns nothing itself; the service's result array comes back through pDataOUT.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, 
                                       string pStParams, 
                                       string pStTipUsua, 
                                       string pStCodUsua, 
                                       out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out String pStError);
    }
}
