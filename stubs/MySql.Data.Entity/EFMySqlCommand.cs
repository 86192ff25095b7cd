// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.Entity), which the package registry here does not
// serve. EF casts each value it reads to the model's exact CLR type, while MySQL answers CASE and literals as
// BIGINT: this command hands EF a reader that converts each column to the type expected.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySql.Data.MySqlClient;

namespace MySql.Data.Entity
{
    internal class EFMySqlCommand : DbCommand
    {
        private readonly MySqlCommand command;
        private readonly Type[] resultTypes;

        public EFMySqlCommand(MySqlCommand command, Type[] resultTypes)
        {
            this.command = command;
            this.resultTypes = resultTypes;
        }

        public override string CommandText { get => command.CommandText; set => command.CommandText = value; }
        public override int CommandTimeout { get => command.CommandTimeout; set => command.CommandTimeout = value; }
        public override CommandType CommandType { get => command.CommandType; set => command.CommandType = value; }
        public override UpdateRowSource UpdatedRowSource { get => command.UpdatedRowSource; set => command.UpdatedRowSource = value; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get => command.Connection; set => command.Connection = (MySqlConnection)value; }
        protected override DbTransaction DbTransaction { get => command.Transaction; set => command.Transaction = (MySqlTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => command.Parameters;

        public override void Cancel() => command.Cancel();
        public override int ExecuteNonQuery() => command.ExecuteNonQuery();
        public override object ExecuteScalar() => command.ExecuteScalar();
        public override void Prepare() => command.Prepare();
        protected override DbParameter CreateDbParameter() => command.CreateParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            DbDataReader reader = command.ExecuteReader(behavior);
            return resultTypes == null ? reader : new EFMySqlDataReader(reader, resultTypes);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                command.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    internal class EFMySqlDataReader : DbDataReader
    {
        private readonly DbDataReader reader;
        private readonly Type[] types;

        public EFMySqlDataReader(DbDataReader reader, Type[] types)
        {
            this.reader = reader;
            this.types = types;
        }

        public override object GetValue(int ordinal)
        {
            object value = reader.GetValue(ordinal);
            Type type = ordinal < types.Length ? types[ordinal] : null;
            if (type == null || value == null || value is DBNull || value.GetType() == type)
            {
                return value;
            }
            return type == typeof(bool) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture)
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int ordinal) => ordinal < types.Length && types[ordinal] != null ? types[ordinal] : reader.GetFieldType(ordinal);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
            {
                values[i] = GetValue(i);
            }
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override int Depth => reader.Depth;
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override bool NextResult() => reader.NextResult();
        public override bool Read() => reader.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close() => reader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                reader.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
