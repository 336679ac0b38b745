/*
 * Adds typeTransportName and IsActive to the local clients_typetransport table when they are
 * missing, checking each name with SHOW COLUMNS before issuing ALTER TABLE. An existing column is
 * reported to the console and keeps whatever type it already has.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Windows;
using Microsoft.Extensions.Configuration;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_ClientsTypeTransport
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;
        private string tableName = "clients_typetransport";

        public Fnc_Database_ClientsTypeTransport(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }

        public void CheckDatabaseUpdateRequired()
        {
            using (MySqlConnection connection = new MySqlConnection(_localConnectionString))
            {
                connection.Open();

                var fields = new List<(string Name, string Type)>();
                fields.Add(("typeTransportName", "VARCHAR(500)"));
                // Entries are handled in list order; if the ALTER for typeTransportName throws,
                // the loop ends before IsActive is checked.
                fields.Add(("IsActive", "INT"));

                foreach (var field in fields)
                {
                    using (MySqlCommand cmd = new MySqlCommand($"SHOW COLUMNS FROM {tableName} LIKE '{field.Name}';", connection))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();
                        if (!reader.HasRows)
                        {
                            // Closing here frees the connection for the ALTER command; in the
                            // other branch the reader is closed after logging instead.
                            reader.Close();
                            using (MySqlCommand alterCmd = new MySqlCommand($"ALTER TABLE {tableName} ADD COLUMN {field.Name} {field.Type};", connection))
                            {
                                alterCmd.ExecuteNonQuery();
                                Console.WriteLine($"Field '{field.Name}' added to table '{tableName}' with type '{field.Type}'.");
                            }
                        }
                        else
                        {
                            Console.WriteLine($"Field '{field.Name}' already exists in table '{tableName}' with type '{field.Type}'.");
                            reader.Close();
                        }
                    }
                }
            }
        }
    }

}
