// Stand-in: EF6 provider for MariaDB over MySqlConnector (no EF6 provider for MariaDB/MySQL is served here).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using MySqlConnector;

namespace MySqlEf
{
    /// <summary>
    /// EF6 provider services for MariaDB. Register with
    /// &lt;provider invariantName="MySqlConnector" type="MySqlEf.MySqlProviderServices, MySqlEf" /&gt;.
    /// </summary>
    public sealed class MySqlProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "MySqlConnector";
        public static readonly MySqlProviderServices Instance = new MySqlProviderServices();

        MySqlProviderServices() { }

        // One manifest serves every MariaDB version, so no connection needs to be opened to pick it.
        protected override string GetDbProviderManifestToken(DbConnection connection) => "MariaDB";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => MySqlProviderManifest.Instance;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var sql = SqlGenerator.Generate(commandTree);
            var command = new MySqlCommand(sql.Text) { CommandType = CommandType.Text };
            foreach (var p in sql.Parameters) command.Parameters.Add(p);
            return new MySqlCommandDefinition(command, sql.ColumnTypes);
        }
    }

    /// <summary>
    /// Hands out clones of the generated command. Query commands are wrapped so that each result column
    /// comes back with the CLR type EF expects (MariaDB returns BIGINT for COUNT, DECIMAL for SUM, integers for predicates).
    /// </summary>
    sealed class MySqlCommandDefinition : DbCommandDefinition
    {
        readonly MySqlCommand _prototype;
        readonly Type[] _columnTypes;

        public MySqlCommandDefinition(MySqlCommand prototype, Type[] columnTypes)
        {
            _prototype = prototype;
            _columnTypes = columnTypes;
        }

        public override DbCommand CreateCommand()
        {
            var command = _prototype.Clone();
            return _columnTypes == null ? command : new TypedCommand(command, _columnTypes);
        }
    }
}
