/*
 * Declares the COM-visible interface that KNmPacnt implements: channel setup, login, and
 * pass-through calls whose untyped object arguments the implementation casts to arrays.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KNmPacntBD
{
    [ComVisible(true)]
    [Guid("6716832E-F8F1-496D-AF3A-29B9E7D1D237")]
    public interface IKNmPacnt    {
        /// <summary>
        /// In KNmPacnt this creates the channel that every other member calls through, so it must
        /// come first.
        /// </summary>
        void Set_Appserver(string host, string port);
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
