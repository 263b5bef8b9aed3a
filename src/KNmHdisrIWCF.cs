/*
 * Declares the COM-visible contract for the bridge: Set_Appserver binds it to a server and service
 * and must come before the other calls, which take and return loosely typed object values so that
 * COM callers can pass variants.
 */
using System;
using System.Runtime.InteropServices;
namespace AppServerBridge
{
    [ComVisible(true), Guid("899F2C70-3C3D-455B-92B4-03A679AD5813")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string server, string service);
        //Meotodos

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
