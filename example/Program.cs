// The desktop client's part: Example.exe HOST PORT USER
using System;
using System.Linq;
using KNmSaldiBD;

class Program
{
    /// <summary>
    /// Formats a value for the console and recurses into nested object[] so rows print as lists: an
    /// array holding {1, "Ana"} and {2, "Luis"} prints as [[1, Ana], [2, Luis]]. Convert.ToString
    /// gives "" for a null.
    /// </summary>
    static string Show(object value)
    {
        object[] array = value as object[];
        return array == null ? Convert.ToString(value) : "[" + string.Join(", ", array.Select(Show)) + "]";
    }

    static void Main(string[] args)
    {
        // The using block disposes the client when Main ends, including the early return after a
        // failed login.
        using (KNmSaldi server = new KNmSaldi())
        {
            server.Set_Appserver(args[0], args[1]);
            // owner and parameters go by ref to the provider calls below. The tests show
            // AS_GetRecords accepting a DBNull.Value parameters and handing it back as "".
            object data_out, owner = null, parameters = DBNull.Value;
            string error;
            // The login array holds the third argument as the user and an empty password. A result
            // of 0 means the login failed, and error then holds the text.
            if (server.ProgramLogin(new object[] { args[2], "" }, out data_out, out error) == 0)
            {
                Console.WriteLine("Login failed: " + error);
                return;
            }
            Console.WriteLine("Login: " + Show(data_out));
            // The array holds only the SQL, so no values are bound. error is printed after the
            // result, so any failure text follows it.
            server.EjecutarSQL(new object[] { "CREATE TABLE EMPLEADOS (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out data_out, out error);
            Console.WriteLine("EjecutarSQL: " + Show(data_out) + error);
            int errors;
            // Each inner array is one row in column order. A MaxErrors of -1 sets no limit, and
            // the answer holds the rows that failed while errors holds their count.
            object failed = server.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out errors, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + errors + " errors, " + Show(failed));
            Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
            int count;
            object rows = server.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + count + " rows " + Show(rows));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        }
    }
}
