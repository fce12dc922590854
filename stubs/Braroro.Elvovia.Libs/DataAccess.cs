// Replacement of the maker's data access libraries. PostgreSqlLink is a real link over Npgsql; FileSqlServerLink is a
// stand-in, since no SQL Server can be had here: it writes the statements and the bulk-copied rows to files.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace Braroro.Elvovia.TC.Libs.DataAccess.PostgreSQL
{
    public interface IPostgreSqlLink
    {
        string Database { get; set; }

        DataTable ExecuteQuery(string sql);

        object ExecuteScalarObj(string sql);
    }

    /// <summary>
    /// Connects with Host, Port, Username and Password of the "PostgreSql" section.
    /// </summary>
    public class PostgreSqlLink : IPostgreSqlLink
    {
        private readonly IConfigurationSection settings;

        public PostgreSqlLink(IConfiguration configuration)
        {
            settings = configuration.GetSection("PostgreSql");
        }

        public string Database { get; set; }

        public DataTable ExecuteQuery(string sql)
        {
            using var connection = Open();
            using var command = new NpgsqlCommand(sql, connection);
            var table = new DataTable();
            table.Load(command.ExecuteReader());
            return table;
        }

        public object ExecuteScalarObj(string sql)
        {
            using var connection = Open();
            using var command = new NpgsqlCommand(sql, connection);
            return command.ExecuteScalar();
        }

        private NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = settings["Host"],
                Port = settings.GetValue("Port", 5432),
                Username = settings["Username"],
                Password = settings["Password"],
                Database = Database
            }.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.DataAccess.SqlServerClient
{
    public interface ISqlServerLink
    {
        string Database { get; set; }

        int CommandTimeout { get; set; }

        void ExecuteNonQuery(string sql);

        void BulkCopy(DataTable table);
    }

    /// <summary>
    /// Stand-in for a SQL Server link: appends each statement to Folder/Database.sql and writes a bulk copy to
    /// Folder/Database.TableName.csv (Folder from the "SqlServer" section).
    /// </summary>
    public class FileSqlServerLink : ISqlServerLink
    {
        private readonly string folder;

        public FileSqlServerLink(IConfiguration configuration)
        {
            folder = configuration["SqlServer:Folder"];
        }

        public string Database { get; set; }

        public int CommandTimeout { get; set; }

        public void ExecuteNonQuery(string sql)
        {
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, Database + ".sql"), sql + Environment.NewLine + "GO" + Environment.NewLine);
        }

        public void BulkCopy(DataTable table)
        {
            Directory.CreateDirectory(folder);
            var lines = table.Rows.Cast<DataRow>()
                .Select(row => string.Join(",", row.ItemArray.Select(value => value is byte[] bytes
                    ? Convert.ToHexString(bytes)
                    : Convert.ToString(value, CultureInfo.InvariantCulture))))
                .Prepend(string.Join(",", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
            File.WriteAllLines(Path.Combine(folder, $"{Database}.{table.TableName}.csv"), lines);
        }
    }
}
