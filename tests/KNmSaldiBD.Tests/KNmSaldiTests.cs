using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmSaldiWCF;
using Xunit;

namespace KNmSaldiBD.Tests
{
    /// <summary>The stand-in server's host, opened in the test process on a free localhost port.</summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// The reconnect test reopens the host on this same port so that the client's address stays
        /// valid.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// Not readonly: the reconnect test replaces this with a newly opened host.
        /// </summary>
        public ServiceHost Host;

        public HostFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = KNmSaldiService.Open(Port);
        }

        public void Dispose()
        {
            // Closes whichever host is current, which may be a replacement opened by a test.
            Host.Close();
        }
    }

    public class KNmSaldiTests : IClassFixture<HostFixture>, IDisposable
    {
        readonly HostFixture host;
        /// <summary>
        /// One client per test, since xunit builds a new instance for each test. The class's
        /// Dispose disposes it.
        /// </summary>
        readonly KNmSaldi server = new KNmSaldi();
        /// <summary>
        /// owner is passed by ref to the provider calls. data_out, error and count take the out
        /// values of whichever call ran last.
        /// </summary>
        object owner, data_out;
        string error;
        int count;

        public KNmSaldiTests(HostFixture host)
        {
            this.host = host;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        void Login()
        {
            server.Set_Appserver("localhost", host.Port.ToString());
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "clave" }, out data_out, out error));
        }

        /// <summary>Logs in and creates a provider of its own holding (1, Ana) and (2, Luis).</summary>
        string Provider()
        {
            Login();
            // The "N" format gives 32 hex digits with no hyphens. With the T prefix, the result is
            // an unquoted identifier that is unique to this test.
            string table = "T" + Guid.NewGuid().ToString("N");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "CREATE TABLE " + table + " (ID INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out data_out, out error));
            // The four values bind in order to the four ? marks, giving the rows (1, Ana) and (2,
            // Luis).
            Assert.Equal(0, server.EjecutarSQL(new object[] { "INSERT INTO " + table + " VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out data_out, out error));
            return table;
        }

        [Fact]
        public void Set_Appserver_opens_a_session_channel_to_the_server()
        {
            server.Set_Appserver("localhost", host.Port.ToString());
            // With no login, the server's fault comes back as a COMException carrying the fault's
            // text. This shows that the channel reached the server.
            Assert.Equal("BuscarFechaServidor: no login in this session", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ProgramLogin_answers_1_with_the_user_or_0_with_the_error_text_when_no_user_is_given()
        {
            server.Set_Appserver("localhost", host.Port.ToString());
            // An empty user fails. The same session can still log in on the next call.
            Assert.Equal(0, server.ProgramLogin(new object[] { "", "clave" }, out data_out, out error));
            Assert.Equal("ProgramLogin: no user given", error);
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "clave" }, out data_out, out error));
            Assert.Equal(new object[] { "ana" }, data_out);
        }

        [Fact]
        public void AS_GetRecords_reads_the_providers_rows_with_null_CommandText_and_DBNull_Params_and_clears_Params()
        {
            string table = Provider();
            object parameters = DBNull.Value;
            // SQLite hands INTEGER values back as long, hence 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } },
                server.AS_GetRecords(table, -1, out count, 0, null, ref parameters, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_sends_a_plain_Params_value_as_a_one_element_array()
        {
            string table = Provider();
            // A plain 2 rather than an array. It binds to the query's single ? mark.
            object parameters = 2;
            Assert.Equal(new object[] { new object[] { "Luis" } },
                server.AS_GetRecords(table, -1, out count, 0, "SELECT NOMBRE FROM " + table + " WHERE ID = ?", ref parameters, ref owner));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_saves_the_rows_and_answers_DBNull()
        {
            string table = Provider();
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(table, new object[] { new object[] { 3, "Eva" } }, -1, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal(new object[] { new object[] { 3L, "Eva" } }, server.AS_RowRequest(table, 3, 0, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_answers_the_rows_that_failed_with_ErrorCount()
        {
            string table = Provider();
            // ID 2 already exists, so its insert breaks the primary key and the row comes back as
            // it was sent, with an int 2 rather than a long. Row 4 is saved, and ErrorCount is 1.
            Assert.Equal(new object[] { new object[] { 2, "Eva" } },
                server.AS_ApplyUpdates(table, new object[] { new object[] { 2, "Eva" }, new object[] { 4, "Eva" } }, -1, out count, ref owner));
            Assert.Equal(1, count);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers()
        {
            string table = Provider();
            // The names arrive as one comma-joined string that also holds every other test's
            // tables, so the test only checks membership.
            Assert.Contains(table, ((string)server.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_answers_the_providers_params()
        {
            // The columns come back in table order.
            Assert.Equal(new object[] { "ID", "NOMBRE" }, server.AS_GetParams(Provider(), ref owner));
        }

        [Fact]
        public void AS_DataRequest_sends_DBNull_Data_as_one_empty_string()
        {
            Assert.Equal(new object[] { "" }, server.AS_DataRequest(Provider(), DBNull.Value));
        }

        [Fact]
        public void AS_RowRequest_answers_the_requested_row()
        {
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, server.AS_RowRequest(Provider(), 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_runs_the_command_with_its_params()
        {
            string table = Provider();
            object parameters = new object[] { 5, "Eva" };
            server.AS_Execute(table, "INSERT INTO " + table + " VALUES (?, ?)", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 5L, "Eva" } }, server.AS_RowRequest(table, 5, 0, ref owner));
        }

        [Fact]
        public void Generic_sends_DBNull_input_as_one_empty_string()
        {
            Login();
            Assert.Equal(1, server.Generic(DBNull.Value, out data_out));
            Assert.Equal(new object[] { "" }, data_out);
        }

        [Fact]
        public void BuscarFechaServidor_answers_the_servers_date()
        {
            Login();
            // A minute either side allows for the time between the server reading its clock and
            // the test reading its own.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_records_the_programs_exit()
        {
            Login();
            server.ActualizarSalidas("NM001");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NM001" }, out data_out, out error));
            Assert.Equal(new object[] { new object[] { "ana" } }, data_out);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_answers_a_path_for_each_program()
        {
            Login();
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "A", "ana", out data_out);
            // The company stays "" until AsignaEmpresa is called, so each path starts with "/".
            Assert.Equal(new object[] { "/NM01.exe", "/NM02.exe" }, data_out);
        }

        [Fact]
        public void GenerarRMT_answers_the_servers_count()
        {
            Login();
            Assert.Equal(2, server.GenerarRMT(new object[] { "2026", "12", "" }));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_sessions_company()
        {
            Login();
            server.AsignaEmpresa(new object[] { "EMP1" });
            server.BuscarPathProgramaArreglo(new object[] { "NM01" }, "", "A", "ana", out data_out);
            Assert.Equal(new object[] { "EMP1/NM01.exe" }, data_out);
        }

        [Fact]
        public void EjecutarSQL_answers_the_rows_or_1_with_the_databases_message()
        {
            string table = Provider();
            // ID > 1 leaves only Luis, and a result of 0 means success.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT NOMBRE FROM " + table + " WHERE ID > ?", 1 }, out data_out, out error));
            Assert.Equal(new object[] { new object[] { "Luis" } }, data_out);
            // SQLite rejects the misspelt keyword. The result is 1 and error holds the database's
            // message.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC 1" }, out data_out, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void A_call_after_a_communication_failure_reconnects_logs_in_again_and_retries()
        {
            string table = Provider();
            // Restarting the host breaks the client's channel. The table survives because the
            // service keeps its database in a static field of this process, so the next call can
            // only read rows after reconnecting and logging in again.
            host.Host.Close();
            host.Host = KNmSaldiService.Open(host.Port);
            object parameters = DBNull.Value;
            // A Count of 1 keeps only the first row.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, server.AS_GetRecords(table, 1, out count, 0, null, ref parameters, ref owner));
            // A replayed login that fails ends the retry with its error text.
            Assert.Equal(0, server.ProgramLogin(new object[] { "", "clave" }, out data_out, out error));
            // This second restart forces another reconnect, and this time the session's last
            // login, with its empty user, is the one replayed.
            host.Host.Close();
            host.Host = KNmSaldiService.Open(host.Port);
            Assert.Equal("ProgramLogin: no user given", Assert.Throws<COMException>(() => server.AS_GetRecords(table, 1, out count, 0, null, ref parameters, ref owner)).Message);
        }

        [Fact]
        public void Failures_are_COMExceptions_faults_with_their_message_others_with_the_type_name()
        {
            // Set_Appserver was never called, so there is no channel. The resulting
            // NullReferenceException is reported by its type name.
            Assert.StartsWith("System.NullReferenceException", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
            Login();
            Assert.Equal("Unknown provider: NOPE", Assert.Throws<COMException>(() => server.AS_GetParams("NOPE", ref owner)).Message);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            Login();
            // The class's Dispose calls Dispose again after this test.
            server.Dispose();
            // A call on the closed channel fails with ObjectDisposedException, reported by its
            // type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
    }
}
