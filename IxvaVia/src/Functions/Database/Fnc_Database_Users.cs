/*
 * Adds the username, password, email and IsActive columns to the users table when they are
 * missing, and reports each one on the console. For each entry, a SHOW COLUMNS lookup on the
 * single open connection is read and closed, then followed by an ALTER TABLE only when it found
 * nothing. Columns that exist are kept as they are. The table must already be there, which
 * Fnc_Database_tables ensures by creating it with an id key.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_Users
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        private string tableName = "users";

        public Fnc_Database_Users(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }
        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                var fieldsToCheck = new List<(string fieldName, string fieldType)>();

                // Define the fields and their expected types
                fieldsToCheck.Add(("username", "VARCHAR(200) NOT NULL"));
                fieldsToCheck.Add(("password", "VARCHAR(200) NOT NULL"));
                // email is VARCHAR(500), wider than the 200 characters allowed for username and
                // password.
                fieldsToCheck.Add(("email", "VARCHAR(500) NOT NULL"));
                // Added to a table that already has rows, this NOT NULL TINYINT(1) column reads 0
                // in each of them, since no DEFAULT is given.
                fieldsToCheck.Add(("IsActive", "TINYINT(1) NOT NULL"));

                // A name that already exists is reported with the listed type even if the table's
                // own definition differs; nothing is retyped.
                foreach (var field in fieldsToCheck)
                {
                    // Query to check if the field exists
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";

                    using (var checkFieldCommand = new MySqlCommand(checkFieldQuery, localConnection))
                    {
                        using (MySqlDataReader reader = checkFieldCommand.ExecuteReader())
                        {
                            if (!reader.HasRows)
                            {
                                // Close the reader before executing the next command
                                reader.Close();

                                // Query to add the field with the specified type
                                string addFieldQuery = $"ALTER TABLE {tableName} ADD COLUMN {field.fieldName} {field.fieldType};";

                                using (var addFieldCommand = new MySqlCommand(addFieldQuery, localConnection))
                                {
                                    addFieldCommand.ExecuteNonQuery();
                                    Console.WriteLine($"Field '{field.fieldName}' added to table '{tableName}' with type '{field.fieldType}'.");
                                }
                            }
                            else
                            {
                                Console.WriteLine($"Field '{field.fieldName}' already exists in table '{tableName}' with type '{field.fieldType}'.");
                                reader.Close(); // Don't forget to close the reader here too
                            }
                        }
                    }
                }
            }
        }
    }
}
