/*
 * Runs the program's schema classes against a throwaway database. It checks the tables, the column
 * counts, the seeded rows and a few of the program's own inserts, then runs the classes again and
 * checks that nothing changed. The constructor derives two connection strings from LocalDb in
 * appsettings.json: one with no database, for create and drop, and one for the new database, which
 * it then creates. xUnit calls Dispose after the test, and Dispose drops that database. Each
 * helper opens its own connection for every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxvaVia.Functions.Database;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Xunit;

namespace IxvaVia.Tests
{
    /// <summary>
    /// The schema classes on an empty database of their own, on the server that appsettings.json
    /// names (the MariaDB stand-in).
    /// </summary>
    public class SchemaTests : IDisposable
    {
        private readonly string serverConnectionString;
        private readonly string connectionString;
        /// <summary>
        /// Eight hex characters taken from a new GUID keep each run's database apart. The name is
        /// placed directly in CREATE and DROP, so it holds only letters, digits and the underscore.
        /// </summary>
        private readonly string databaseName = "ixvavia_schema_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SchemaTests()
        {
            IConfiguration configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();
            var builder = new MySqlConnectionStringBuilder(configuration.GetConnectionString("LocalDb"));
            // An empty database name gives a connection to the server itself, which is needed
            // because the test database does not exist yet when CREATE runs.
            builder.Database = "";
            serverConnectionString = builder.ConnectionString;
            builder.Database = databaseName;
            connectionString = builder.ConnectionString;

            Execute(serverConnectionString, $"CREATE DATABASE {databaseName}");
        }

        public void Dispose()
        {
            // IF EXISTS keeps the drop from failing when the database is already gone.
            Execute(serverConnectionString, $"DROP DATABASE IF EXISTS {databaseName}");
        }

        /// <summary>In the order DatabaseUpdate.ApplyDatabaseUpdates runs them.</summary>
        private void RunSchemaClasses()
        {
            // The tables are created first, and then each class runs its update check against
            // them.
            new Fnc_Database_tables(connectionString).CheckAndCreateTables();
            new Fnc_Database_Users(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_Clients(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_ClientsPaymentterm(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_ClientsPaymentType(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_ClientsTypeTransport(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_ClientsVehicles(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_ClientsVehiclesConfig(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_PermitsContract(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_PermitsTempContract(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_PermitsContractDocuments(connectionString).CheckDatabaseUpdateRequired();
            new Fnc_Database_PermitsState(connectionString).CheckDatabaseUpdateRequired();
        }

        [Fact]
        public void SchemaCreatesEveryTableWithItsColumnsAndASecondRunKeepsTheRows()
        {
            RunSchemaClasses();

            // id and the columns each class lists.
            var expectedColumnCounts = new Dictionary<string, int>
            {
                ["clients"] = 24,
                ["clients_paymentterm"] = 2,
                ["clients_paymenttype"] = 3,
                ["clients_typetransport"] = 3,
                ["clients_vehicles"] = 24,
                ["clients_vehicles_config"] = 82,
                ["permitstemp_contract"] = 17,
                ["permits_contract"] = 11,
                ["permits_contract_documents"] = 9,
                ["permits_state"] = 4,
                ["users"] = 5
            };
            // Equal on two dictionaries compares their key-value pairs regardless of order. An
            // extra table, a missing table or any count that is off fails the test. The config
            // table's 82 matches the 81 columns Frm_ClientsVehiclesConfiguration writes (13 times
            // 6, plus clientId, vehicleId and vehicleNumber) plus id.
            Assert.Equal(expectedColumnCounts, ColumnCounts());

            // The provinces and territories, then the states, under the two countries the state lists sort on.
            Assert.Equal(13L, Scalar("SELECT COUNT(*) FROM permits_state WHERE stateCountry = 'Canada'"));
            // 63 rows in all, with 13 in Canada, leaves 50 rows under the other country.
            Assert.Equal(63L, Scalar("SELECT COUNT(*) FROM permits_state"));

            // The queries of Frm_Config_PaymentType.
            Execute(connectionString, "INSERT INTO clients_paymenttype (paymentType, IsActive) VALUES (@paymentType, 1)", ("@paymentType", "Chèque"));
            // Scalar returns the first column of the first row, so this reads the one active
            // payment type back.
            Assert.Equal("Chèque", Scalar("SELECT paymentType FROM clients_paymenttype WHERE IsActive = 1 ORDER BY paymentType ASC"));

            // The document insert of Frm_PermitsAdd and Frm_PermitsModify_FromCalendar.
            Execute(connectionString, @"INSERT INTO permits_contract_documents
                    (contractDocName, contractDBDocName, contractDocLoc, contractDocDate, CreatedBy, contractClientName, contractClientCode, contractNumber)
                    VALUES (@DocName, @DBDocName, @DocLoc, @DocDate, @CreatedBy, @ClientName, @ClientCode, @contractNumber)",
                ("@DocName", "permis"), ("@DBDocName", "C12-P7-20261213-1.pdf"), ("@DocLoc", @"F:\CylaLio\Permis\C12\C12-P7-20261213-1.pdf"),
                ("@DocDate", new DateTime(2026, 12, 13)), ("@CreatedBy", "agent"), ("@ClientName", "Transports Gagnon"),
                ("@ClientCode", "C12"), ("@contractNumber", "P7"));
            Assert.Equal("Transports Gagnon", Scalar("SELECT contractClientName FROM permits_contract_documents WHERE contractNumber = 'P7'"));

            // A ten-digit NEQ, sent as the text of Frm_ClientsModify's box, is kept whole.
            Execute(connectionString, "INSERT INTO clients (clientName, clientCode, clientNEQ) VALUES (@clientName, @clientCode, @clientNEQ)",
                ("@clientName", "Transports Gagnon"), ("@clientCode", "C12"), ("@clientNEQ", "3368712345"));
            // 3368712345 is larger than 2147483647, so a signed 32-bit column could not hold it.
            // Convert.ToInt64 accepts whichever numeric or text type the column returns.
            Assert.Equal(3368712345L, Convert.ToInt64(Scalar("SELECT clientNEQ FROM clients WHERE clientCode = 'C12'")));

            // The second run must find the schema in place and change neither the columns nor the
            // rows.
            RunSchemaClasses();

            Assert.Equal(expectedColumnCounts, ColumnCounts());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM clients_paymenttype"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM permits_contract_documents"));
            // An unchanged 63 shows that the second run did not seed the states again.
            Assert.Equal(63L, Scalar("SELECT COUNT(*) FROM permits_state"));
        }

        /// <summary>
        /// Maps each table of this test database to its number of columns. It covers every table in
        /// the schema, not only the expected ones.
        /// </summary>
        private Dictionary<string, int> ColumnCounts()
        {
            var counts = new Dictionary<string, int>();
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                var cmd = new MySqlCommand("SELECT TABLE_NAME, COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @schema GROUP BY TABLE_NAME", connection);
                cmd.Parameters.AddWithValue("@schema", databaseName);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        counts[reader.GetString(0)] = reader.GetInt32(1);
                    }
                }
            }
            return counts;
        }

        private object Scalar(string query)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // This takes no parameters, so it is used only for fixed queries.
                return new MySqlCommand(query, connection).ExecuteScalar();
            }
        }

        /// <summary>
        /// Static and given a connection string, so the constructor and Dispose can run statements
        /// on the server connection. Each name and value pair is added with AddWithValue.
        /// </summary>
        private static void Execute(string connection, string query, params (string Name, object Value)[] parameters)
        {
            using (var mySqlConnection = new MySqlConnection(connection))
            {
                mySqlConnection.Open();
                var cmd = new MySqlCommand(query, mySqlConnection);
                foreach (var parameter in parameters)
                {
                    cmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
