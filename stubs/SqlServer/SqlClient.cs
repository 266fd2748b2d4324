// Stand-in for System.Data.SqlClient (SQL Server, which can't run here): the types and members the code calls,
// each handing on to MySqlConnector 2.4.0 over MariaDB. Stored procedures become CALL (MySqlConnector binds
// parameters by name, '@' stripped); the T-SQL texts "EXEC [proc] @a, @b" and "[proc]" become "CALL proc(@a, @b)".
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection C;

        public SqlConnection(string connectionString)
        {
            // A SQL Server "host\instance" names no instance on MariaDB: keep the host.
            var b = new MySqlConnectionStringBuilder(connectionString);
            b.Server = b.Server.Split('\\')[0];
            C = new MySqlConnection(b.ConnectionString);
        }

        public void Open() => C.Open();
        public SqlTransaction BeginTransaction() => new SqlTransaction(this);
        public void Dispose() => C.Dispose();
    }

    public class SqlTransaction : IDisposable
    {
        internal readonly MySqlTransaction T;

        internal SqlTransaction(SqlConnection connection)
        {
            Connection = connection;
            T = connection.C.BeginTransaction();
        }

        public SqlConnection Connection { get; }
        public void Commit() => T.Commit();
        public void Rollback() => T.Rollback();
        public void Dispose() => T.Dispose();
    }

    public class SqlCommand : IDisposable
    {
        static readonly Regex Exec = new Regex(@"^\s*(?:EXEC(?:UTE)?\s+)?\[([^\]]+)\]\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        readonly MySqlCommand M;

        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction = null)
        {
            M = new MySqlCommand(cmdText, connection.C, transaction?.T);
            Parameters = new SqlParameterCollection(M.Parameters);
        }

        public SqlParameterCollection Parameters { get; }
        public CommandType CommandType { set => M.CommandType = value; }
        public int CommandTimeout { set => M.CommandTimeout = value; }

        internal MySqlCommand Ready()
        {
            if (M.CommandType == CommandType.Text)
                M.CommandText = Exec.Replace(M.CommandText, "CALL $1($2)");
            return M;
        }

        public int ExecuteNonQuery() => Ready().ExecuteNonQuery();
        public object ExecuteScalar() => Ready().ExecuteScalar();
        public SqlDataReader ExecuteReader() => new SqlDataReader(Ready().ExecuteReader());
        public void Dispose() => M.Dispose();
    }

    public class SqlParameterCollection
    {
        readonly MySqlParameterCollection L;
        internal SqlParameterCollection(MySqlParameterCollection list) { L = list; }

        public SqlParameter Add(SqlParameter value)
        {
            L.Add(value.P);
            return value;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));

        public void AddRange(SqlParameter[] values)
        {
            foreach (var p in values) Add(p);
        }
    }

    public class SqlParameter
    {
        internal readonly MySqlParameter P;

        public SqlParameter(string parameterName, object value) { P = new MySqlParameter(parameterName, value); }

        public SqlParameter(string parameterName, SqlDbType dbType, int size = 0)
        {
            P = new MySqlParameter(parameterName, Tipo(dbType), size);
        }

        static MySqlDbType Tipo(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.Int: return MySqlDbType.Int32;
                case SqlDbType.BigInt: return MySqlDbType.Int64;
                case SqlDbType.Decimal: return MySqlDbType.Decimal;
                case SqlDbType.Bit: return MySqlDbType.Bool;
                case SqlDbType.DateTime: return MySqlDbType.DateTime;
                case SqlDbType.Text: case SqlDbType.NText: return MySqlDbType.Text;
                default: return MySqlDbType.VarChar;
            }
        }

        public ParameterDirection Direction { get => P.Direction; set => P.Direction = value; }
        public object Value { get => P.Value; set => P.Value = value; }
    }

    public class SqlDataReader : IDisposable
    {
        readonly MySqlDataReader R;
        internal SqlDataReader(MySqlDataReader reader) { R = reader; }

        public object this[string name] => R[name];
        public bool Read() => R.Read();
        public void Dispose() => R.Dispose();
    }

    public class SqlDataAdapter : IDisposable
    {
        readonly SqlCommand C;
        public SqlDataAdapter(SqlCommand selectCommand) { C = selectCommand; }

        public int Fill(DataTable dataTable)
        {
            using (var a = new MySqlDataAdapter(C.Ready())) return a.Fill(dataTable);
        }

        public void Dispose() { }
    }
}
