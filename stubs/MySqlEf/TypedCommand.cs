// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;

namespace MySqlEf
{
    /// <summary>A MySqlCommand whose readers convert each column to the CLR type of the query's result column.</summary>
    sealed class TypedCommand : DbCommand
    {
        readonly MySqlCommand _inner;
        readonly Type[] _types;

        public TypedCommand(MySqlCommand inner, Type[] types)
        {
            _inner = inner;
            _types = types;
        }

        public override string CommandText { get => _inner.CommandText; set => _inner.CommandText = value; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get => _inner.DesignTimeVisible; set => _inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get => _inner.Connection; set => _inner.Connection = (MySqlConnection)value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (MySqlTransaction)value; }

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() => _inner.Prepare();
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();
        public override object ExecuteScalar() => TypedReader.Convert(_inner.ExecuteScalar(), _types[0]);
        public override Task<int> ExecuteNonQueryAsync(CancellationToken token) => _inner.ExecuteNonQueryAsync(token);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Only the first result set is buffered, so NextResult on the returned reader gives
            // false, unlike a MySqlConnector reader, which moves on to the next result of a
            // multi-statement command.
            using (var reader = _inner.ExecuteReader(behavior))
                return new TypedReader(Buffer(reader), _types);
        }

        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken token)
        {
            using (var reader = await _inner.ExecuteReaderAsync(behavior, token).ConfigureAwait(false))
                return new TypedReader(Buffer(reader), _types);
        }

        /// <summary>
        /// The whole result read at once, so the connection is free for the next query while the
        /// caller still reads this one (what SQL Server's multiple active result sets allowed).
        /// </summary>
        static DbDataReader Buffer(DbDataReader reader)
        {
            var table = new DataTable();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                // A repeated column name gets "#" and its ordinal appended, so GetName and
                // GetOrdinal on the returned reader use that altered name, where a MySqlConnector
                // reader keeps the name the server sent.
                table.Columns.Add(table.Columns.Contains(name) ? name + "#" + i : name, reader.GetFieldType(i));
            }
            var values = new object[reader.FieldCount];
            while (reader.Read())
            {
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table.CreateDataReader();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    sealed class TypedReader : DbDataReader
    {
        readonly DbDataReader _inner;
        readonly Type[] _types;

        public TypedReader(DbDataReader inner, Type[] types)
        {
            _inner = inner;
            _types = types;
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || value is DBNull || value.GetType() == type) return value;
            if (type == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        Type TypeOf(int ordinal) => ordinal < _types.Length ? _types[ordinal] : _inner.GetFieldType(ordinal);

        public override object GetValue(int ordinal) => Convert(_inner.GetValue(ordinal), TypeOf(ordinal));
        public override Type GetFieldType(int ordinal) => TypeOf(ordinal);
        public override int GetValues(object[] values)
        {
            var n = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);
        public override char GetChar(int ordinal) => System.Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);
        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);
        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);
        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);
        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override Task<bool> IsDBNullAsync(int ordinal, CancellationToken token) => _inner.IsDBNullAsync(ordinal, token);
        public override int FieldCount => _inner.FieldCount;
        public override int Depth => _inner.Depth;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override bool Read() => _inner.Read();
        public override Task<bool> ReadAsync(CancellationToken token) => _inner.ReadAsync(token);
        public override bool NextResult() => _inner.NextResult();
        public override Task<bool> NextResultAsync(CancellationToken token) => _inner.NextResultAsync(token);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable() => _inner.GetSchemaTable();
        public override void Close() => _inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
