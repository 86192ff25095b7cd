// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.Entity), which the package registry here does not
// serve. It covers what EFDbContext's repositories need over MySql.Data: the provider manifest, SQL for the
// command trees (MySqlSqlGenerator), database-exists. No CreateDatabase, no migrations: the schema is loaded by SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Xml;
using MySql.Data.MySqlClient;

namespace MySql.Data.Entity
{
    /// <summary>
    /// The EF6 provider services for the invariant name MySql.Data.MySqlClient.
    /// </summary>
    public class MySqlProviderServices : DbProviderServices
    {
        public static readonly MySqlProviderServices Instance = new MySqlProviderServices();

        private static readonly MySqlProviderManifest manifest = new MySqlProviderManifest();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is fixed and the connection is never opened for it, whereas MySQL's
            // provider reads the server version to choose the token.
            return "8.0";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return manifest;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new MySqlSqlGenerator();
            string sql = generator.Generate(commandTree);

            var parameters = new List<MySqlParameter>();
            foreach (var p in commandTree.Parameters)
            {
                // an initializer, not new MySqlParameter(name, DbType): that binds to the (name, object value) constructor
                parameters.Add(new MySqlParameter { ParameterName = p.Key, DbType = DbTypeOf(p.Value), IsNullable = true });
            }
            foreach (var c in generator.Constants)
            {
                parameters.Add(new MySqlParameter { ParameterName = c.Key, Value = c.Value });
            }
            return new MySqlCommandDefinition(sql, parameters, ResultTypes(commandTree));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, Lazy<StoreItemCollection> storeItemCollection)
        {
            // connect without the database and ask the server's catalogue: the model is never built
            var builder = new MySqlConnectionStringBuilder(connection.ConnectionString);
            string database = builder.Database;
            if (string.IsNullOrEmpty(database))
            {
                return false;
            }
            builder.Database = "";
            using (var conn = new MySqlConnection(builder.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name";
                cmd.Parameters.Add(new MySqlParameter { ParameterName = "@name", DbType = DbType.String, Value = database });
                if (commandTimeout.HasValue)
                {
                    cmd.CommandTimeout = commandTimeout.Value;
                }
                return Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
            }
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return DbDatabaseExists(connection, commandTimeout, new Lazy<StoreItemCollection>(() => storeItemCollection));
        }

        /// <summary>The CLR type of each column the command's reader returns (null when it returns none).</summary>
        private static Type[] ResultTypes(DbCommandTree tree)
        {
            TypeUsage type = null;
            if (tree is DbQueryCommandTree query)
            {
                type = ((CollectionType)query.Query.ResultType.EdmType).TypeUsage;
            }
            else if (tree is DbInsertCommandTree insert && insert.Returning != null)
            {
                type = insert.Returning.ResultType;
            }
            if (type == null)
            {
                return null;
            }
            if (type.EdmType is RowType row)
            {
                var types = new Type[row.Properties.Count];
                for (int i = 0; i < types.Length; i++)
                {
                    types[i] = ClrTypeOf(row.Properties[i].TypeUsage);
                }
                return types;
            }
            return new[] { ClrTypeOf(type) };
        }

        internal static Type ClrTypeOf(TypeUsage type)
        {
            EdmType edm = type.EdmType is EnumType e ? e.UnderlyingType : type.EdmType;
            return edm is PrimitiveType p ? p.ClrEquivalentType : null;
        }

        internal static DbType DbTypeOf(TypeUsage type)
        {
            EdmType edm = type.EdmType is EnumType e ? e.UnderlyingType : type.EdmType;
            switch ((edm as PrimitiveType)?.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return DbType.Boolean;
                case PrimitiveTypeKind.Byte: return DbType.Byte;
                case PrimitiveTypeKind.SByte: return DbType.SByte;
                case PrimitiveTypeKind.Int16: return DbType.Int16;
                case PrimitiveTypeKind.Int32: return DbType.Int32;
                case PrimitiveTypeKind.Int64: return DbType.Int64;
                case PrimitiveTypeKind.Decimal: return DbType.Decimal;
                case PrimitiveTypeKind.Double: return DbType.Double;
                case PrimitiveTypeKind.Single: return DbType.Single;
                case PrimitiveTypeKind.DateTime: return DbType.DateTime;
                case PrimitiveTypeKind.Time: return DbType.Time;
                case PrimitiveTypeKind.Guid: return DbType.Guid;
                case PrimitiveTypeKind.Binary: return DbType.Binary;
                default: return DbType.String;
            }
        }
    }

    /// <summary>
    /// The store types (ProviderManifest.xml) and their mapping to and from the EDM primitive types.
    /// </summary>
    internal class MySqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public MySqlProviderManifest()
            : base(XmlReader.Create(typeof(MySqlProviderManifest).Assembly.GetManifestResourceStream("MySql.Data.Entity.ProviderManifest.xml")))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, so any read of the store schema definition or
            // store schema mapping fails; MySQL's provider returns readers for those.
            throw new ProviderIncompatibleException("MySql.Data.Entity does not provide " + informationType);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '~';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_");
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)(edmType.EdmType is EnumType e ? e.UnderlyingType : edmType.EdmType)).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return Store("bool");
                case PrimitiveTypeKind.Int16: return Store("smallint");
                case PrimitiveTypeKind.Int32: return Store("int");
                case PrimitiveTypeKind.Int64: return Store("bigint");
                case PrimitiveTypeKind.Double: return Store("double");
                case PrimitiveTypeKind.Single: return Store("float");
                case PrimitiveTypeKind.DateTime: return Store("datetime");
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["longblob"], false);
                case PrimitiveTypeKind.Decimal:
                    byte precision = Facet(edmType, "Precision") is byte p ? p : (byte)18;
                    byte scale = Facet(edmType, "Scale") is byte s ? s : (byte)2;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], precision, scale);
                case PrimitiveTypeKind.String:
                    // strings without a length are longtext
                    if (Facet(edmType, "MaxLength") is int length && length <= 16383)
                    {
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, length);
                    }
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["longtext"], true, false);
                default:
                    // Kinds without a case here, such as Byte, Guid or Time, throw, although
                    // MySQL's provider has store types for them.
                    throw new NotSupportedException("MySql.Data.Entity has no store type for " + kind);
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            string name = storeType.EdmType.Name.ToLowerInvariant();
            PrimitiveType edm = StoreTypeNameToEdmPrimitiveType[name];
            switch (name)
            {
                case "decimal":
                    return TypeUsage.CreateDecimalTypeUsage(edm, Facet(storeType, "Precision") as byte? ?? 18, Facet(storeType, "Scale") as byte? ?? 2);
                case "varchar":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false, Facet(storeType, "MaxLength") as int? ?? 255);
                case "longtext":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "longblob":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "datetime":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }

        private static object Facet(TypeUsage type, string name)
        {
            return type.Facets.TryGetValue(name, false, out Facet facet) && !facet.IsUnbounded ? facet.Value : null;
        }
    }

    /// <summary>
    /// One statement: its SQL, its parameters and the CLR types its reader must hand EF.
    /// </summary>
    internal class MySqlCommandDefinition : DbCommandDefinition
    {
        private readonly string sql;
        private readonly List<MySqlParameter> parameters;
        private readonly Type[] resultTypes;

        public MySqlCommandDefinition(string sql, List<MySqlParameter> parameters, Type[] resultTypes)
        {
            this.sql = sql;
            this.parameters = parameters;
            this.resultTypes = resultTypes;
        }

        public override DbCommand CreateCommand()
        {
            var command = new MySqlCommand(sql);
            foreach (var p in parameters)
            {
                command.Parameters.Add(p.Clone());
            }
            return new EFMySqlCommand(command, resultTypes);
        }
    }
}
