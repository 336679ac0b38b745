/*
 * Creates any of eleven named tables that are absent, each with only an auto-increment integer id
 * as primary key, and reports every table as created or already existing. The column-check classes
 * in this namespace depend on it, since their SHOW COLUMNS and ALTER TABLE statements fail on a
 * table that does not exist. Existing tables are left untouched. It uses the MySqlConnector
 * library rather than MySql.Data.
 */
using MySqlConnector;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_tables
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        public Fnc_Database_tables(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }

        public void CheckAndCreateTables()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                var tablesToCheck = new List<string>
                {
                    "clients",
                    "clients_paymentterm",
                    "clients_paymenttype",
                    "clients_typetransport",
                    "clients_vehicles",
                    "clients_vehicles_config",
                    "permitstemp_contract",
                    "permits_contract",
                    "permits_contract_documents",
                    "permits_state",
                    "users"
                };

                foreach (var tableName in tablesToCheck)
                {
                    // Without a %, LIKE requires the whole name to match, so 'clients' does not
                    // match 'clients_vehicles'.
                    string checkTableQuery = $"SHOW TABLES LIKE '{tableName}';";

                    using (var checkTableCommand = new MySqlCommand(checkTableQuery, localConnection))
                    {
                        // The reader is closed right after HasRows is read, because CREATE TABLE
                        // cannot run on this connection while a reader is open.
                        var reader = checkTableCommand.ExecuteReader();
                        bool tableExists = reader.HasRows;
                        reader.Close();

                        if (!tableExists)
                        {
                            // Only the id column is created here; every other column comes from
                            // the matching class's CheckDatabaseUpdateRequired, so this method
                            // must run before those.
                            string createTableQuery = $@"
                        CREATE TABLE {tableName} (
                            id INT AUTO_INCREMENT PRIMARY KEY
                        );";

                            using (var createTableCommand = new MySqlCommand(createTableQuery, localConnection))
                            {
                                createTableCommand.ExecuteNonQuery();
                                Console.WriteLine($"Table '{tableName}' created successfully.");
                            }
                        }
                        else
                        {
                            Console.WriteLine($"Table '{tableName}' already exists.");
                        }
                    }
                }
            }
        }
    }
}
