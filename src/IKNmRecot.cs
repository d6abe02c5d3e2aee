/*
 * Declares the COM-visible contract that KNmRecot implements. Each member forwards to the WCF
 * operation of the same name, and arrays are typed as object so COM variants can pass through.
 */
using System;
using System.Runtime.InteropServices;
using Midas;


namespace KNmRecotBD
{
    #region IKNmRecot interface
    [ComVisible(true), Guid("832DECD8-9F36-4271-8C28-9DEE673A1F42")]
    public interface IKNmRecot
    {
        /// <summary>
        /// Call this before the other members, since they all go through the channel it creates.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion
}
