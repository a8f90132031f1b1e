// Stand-in for the Kactus application server: the operations of IKNmPacntWCF for one session,
// kept in memory and computed from what they receive.
using KNmPacntBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KNmPacntWCF
{
    public class Service : IKNmPacntWCF
    {
        private readonly string user;
        private readonly string password;
        private readonly Dictionary<string, object[]> records = new Dictionary<string, object[]>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public bool LoggedIn { get; private set; }

        public Service(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            bool valid = Equals(pDataIN[0], user) && Equals(pDataIN[1], password);
            LoggedIn |= valid;
            pDataOUT = valid ? new object[] { user } : null;
            pStError = valid ? "" : "Usuario o clave no válidos";
            return valid ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A DataSnap provider applies the delta's changes to its dataset and returns the ones
            // it could not apply. This stub instead stores the array as the provider's whole
            // record list and reports no errors.
            records[ProviderName] = (object[])Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", records.Keys);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            // Options, CommandText and Params, which a DataSnap provider uses, are ignored here.
            object[] found = records.GetValueOrDefault(ProviderName, new object[0]);
            object[] result = Count == -1 ? found : found.Take(Count).ToArray();
            RecsOut = result.Length;
            return result;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            parameters[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return parameters.GetValueOrDefault(ProviderName);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(item => (object)Path.Combine(Environment.CurrentDirectory, item + ".exe")).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Console.WriteLine("AsignaEmpresa: " + string.Join(", ", pDataIN));
        }
    }
}
