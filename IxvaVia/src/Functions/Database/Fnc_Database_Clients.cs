/*
 * Brings the local clients table up to a fixed column set without touching existing data. For each
 * listed column it asks MySQL whether the column exists and adds it only when it is absent,
 * logging either outcome to the console. It runs over the local connection string given to the
 * constructor, as one step of DatabaseUpdate.ApplyDatabaseUpdates. Columns already present are
 * left alone, so a repeated run only adds what is still missing.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Windows;
using Microsoft.Extensions.Configuration;
using IxvaVia.Functions;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_Clients
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;
        private string tableName = "clients";

        public Fnc_Database_Clients(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }
        public void CheckDatabaseUpdateRequired()
        {
            using (MySqlConnection connection = new MySqlConnection(_localConnectionString))
            {
                connection.Open();

                // Missing columns are appended in this list's order, each at the end of the table.
                // The type strings go verbatim into ALTER TABLE, so any MySQL column definition
                // can be written here.
                List<(string Name, string Type)> fields = new List<(string Name, string Type)>
                    {
                        ("clientName", "VARCHAR(500)"),
                        ("clientCode", "VARCHAR(20)"),
                        ("clientWebsite", "VARCHAR(500)"),
                        ("clientPhone", "VARCHAR(200)"),
                        ("clientPaymentType", "VARCHAR(500)"),
                        ("clientPaymentTerm", "VARCHAR(500)"),
                        ("clientAddressLine1", "VARCHAR(500)"),
                        ("clientAddressLine2", "VARCHAR(500)"),
                        ("clientEmail", "VARCHAR(200)"),
                        ("clientTransportType", "VARCHAR(500)"),
                        ("clientDBA", "VARCHAR(500)"),
                        ("clientPrincipalName", "VARCHAR(500)"),
                        ("clientPrincipalCellPhone", "VARCHAR(500)"),
                        ("clientSecondContactName", "VARCHAR(500)"),
                        ("clientSecondContactEmail", "VARCHAR(500)"),
                        ("clientFaxPhone", "VARCHAR(500)"),
                        ("clientOtherPhone", "VARCHAR(500)"),
                        ("clientNEQ", "BIGINT"),
                        ("clientPostalCode", "VARCHAR(500)"),
                        ("clientComments", "VARCHAR(500)"),
                        ("clientCDL", "VARCHAR(30)"),
                        ("clientCNESST", "VARCHAR(30)"),
                        ("IsActive", "TINYINT(1)"),
                    };


                foreach (var field in fields)
                {
                    // The column name serves as the LIKE pattern, so '_' or '%' in a name would
                    // act as wildcards; none of the names listed contains them. If the table
                    // itself is absent this query throws, and the exception leaves the method
                    // uncaught, so the remaining columns are not checked.
                    using (MySqlCommand cmd = new MySqlCommand($"SHOW COLUMNS FROM {tableName} LIKE '{field.Name}';", connection))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();
                        if (!reader.HasRows)
                        {
                            // The reader must be closed before the ALTER runs, because a
                            // MySqlConnection cannot execute another command while a reader on it
                            // is still open.
                            reader.Close();
                            using (MySqlCommand alterCmd = new MySqlCommand($"ALTER TABLE {tableName} ADD COLUMN {field.Name} {field.Type};", connection))
                            {
                                alterCmd.ExecuteNonQuery();
                                Console.WriteLine($"Field '{field.Name}' added to table '{tableName}' with type '{field.Type}'.");
                            }
                        }
                        else
                        {
                            // Only the name is compared: an existing column whose type differs
                            // from the listed one is reported here but not altered.
                            Console.WriteLine($"Field '{field.Name}' already exists in table '{tableName}' with type '{field.Type}'.");
                            reader.Close();
                        }
                    }
                }
            }
        }
    }
}
