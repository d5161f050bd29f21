/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM clients set the
 * application server address, log in and call the other server operations; array data is typed as
 * object.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmSaldiBD
{
    [Guid("F4F611AC-78AE-400A-9BA0-91AE58E5BF65")]
    [ComVisible(true)]
    public interface IKNmSaldi
    {
            /// <summary>
            /// Must be called before any other member of the implementing class, which has no
            /// channel until then.
            /// </summary>
            void Set_Appserver(string server, string port);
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
