/*
 * Defines the COM contract, identified by its fixed Guid, that COM clients call for login, generic
 * calls, server date, program paths and SQL. Parameters are plain objects so COM variants can
 * pass, and KNmParei implements it by forwarding each call to a WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPareiBD
{
    [ComVisible(true), Guid("8C00914A-18EC-41A8-9BD2-64C5C453AB8B")]
    public interface IKNmParei
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out string p_txtError);

        int Generic(System.Object pDataIN, out System.Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(System.Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out System.Object pDataOUT);

        int GenerarRMT(System.Object pDataIN);

        void AsignaEmpresa(System.Object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
