// Stand-in for the application server: serves the contract IKNmSaldiWCF over net.tcp on this
// machine, one service instance a session, with its data in one in-memory SQLite database that all
// sessions share; the providers are its tables. Every answer is computed from the call's input and
// this state. Any password is accepted: it is a plain stand-in for the sign-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmSaldiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmSaldiWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmSaldiService : IKNmSaldiWCF
    {
        static readonly SqliteConnection Db = OpenDatabase();
        string user, company = "";

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("KNmSaldiWCF listening on net.tcp://localhost:" + args[0] + "/KNmSaldiWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the host of the service on the port, with the known-types behaviour.</summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmSaldiService));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmSaldiWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmSaldiWCF").Contract);
            host.Open();
            return host;
        }

        static SqliteConnection OpenDatabase()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (USUARIO TEXT, PROGRAMA TEXT)", db).ExecuteNonQuery();
            return db;
        }

        /// <summary>
        /// Runs the SQL with the values bound in order to its ? marks: a query answers its rows, each an
        /// object[], and another statement the number of rows it changed.
        /// </summary>
        static object[] Run(string sql, IEnumerable<object> values)
        {
            lock (Db)
            {
                SqliteCommand command = new SqliteCommand(sql, Db);
                foreach (object value in values)
                    command.Parameters.Add(new SqliteParameter { Value = value });
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object> rows = new List<object>();
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                    return reader.FieldCount == 0 ? new object[] { reader.RecordsAffected } : rows.ToArray();
                }
            }
        }

        static object[] Columns(string provider)
        {
            object[] columns = Run("SELECT name FROM pragma_table_info(?)", new object[] { provider }).Select(row => ((object[])row)[0]).ToArray();
            if (columns.Length == 0)
                throw new FaultException("Unknown provider: " + provider);
            return columns;
        }

        static IEnumerable<object> NonEmpty(IEnumerable<object> values)
        {
            return values.Where(value => Convert.ToString(value) != "");
        }

        static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "[" + string.Join(", ", array.Select(Show)) + "]";
        }

        /// <summary>Prints the call; every operation but ProgramLogin needs a login in this session.</summary>
        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + " " + Show(args));
            if (user == null && operation != "ProgramLogin")
                throw new FaultException(operation + ": no login in this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "";
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (name == "")
            {
                pStError = "ProgramLogin: no user given";
                return 0;
            }
            user = name;
            pDataOUT = new object[] { user };
            return 1;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return Columns(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            Columns(ProviderName);
            object[] rows = Run(CommandText == "" ? "SELECT * FROM \"" + ProviderName + "\"" : CommandText, NonEmpty(Params));
            if (Count >= 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Columns(ProviderName);
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
                try
                {
                    Run("INSERT INTO \"" + ProviderName + "\" VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            Columns(ProviderName);
            Run(CommandText, NonEmpty(Params as object[] ?? new[] { Params }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            return Run("SELECT * FROM \"" + ProviderName + "\" WHERE \"" + Columns(ProviderName)[0] + "\" = ?", new[] { Row });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            Run("INSERT INTO SALIDAS VALUES (?, ?)", new object[] { user, pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return NonEmpty(pDataIN).Count();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1));
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
