/*
 * Declares the COM-visible interface for the session and business calls that AppServerClient
 * forwards to the service next to its IAppServer data calls. Arguments are typed object so COM
 * variants can be passed; the class casts them to object[] before calling the contract.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace AppServerProxy
{
     [ComVisible(true)]
     [Guid("0AB72FC9-3C0C-461B-B9C1-68C3F01C3911")]
     public interface IAppServerClient
     {
          /// <summary>
          /// Must be called first, since it creates the channel that every other member uses.
          /// </summary>
          void    Set_Appserver (string valueA, string valueB);
         int ProgramLogin(object p_data_in,
                           out object p_data_out,
                           out string p_txtError);

         int Generic(object pDataIN,
                      out object pDataOUT);

         DateTime BuscarFechaServidor();

         void ActualizarSalidas(string pStCodProg);

         void BuscarPathProgramaArreglo(object pArrPrograma,
                                         string pStParams,
                                         string pStTipUsua,
                                         string pStCodUsua,
                                         out object pDataOUT);

         int GenerarRMT(object pDataIN);

         void AsignaEmpresa(object pDataIN);

         int EjecutarSQL(object pDataIN,
                          out object pDataOUT,
                          out string pStError);
     }
}
