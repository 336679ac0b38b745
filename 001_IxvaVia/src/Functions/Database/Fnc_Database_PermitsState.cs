using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    /// <summary>
    /// Adds any missing columns to permits_state and leaves existing columns unchanged. There is no
    /// IsActive column here.
    /// </summary>
    public class Fnc_Database_PermitsState
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        private string tableName = "permits_state";

        public Fnc_Database_PermitsState(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }
        /// <summary>
        /// The table must already exist. Each run makes three SHOW COLUMNS queries plus one ALTER
        /// for each absent column.
        /// </summary>
        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                var fieldsToCheck = new List<(string fieldName, string fieldType)>();

                // Define the fields and their expected types
                fieldsToCheck.Add(("stateName", "VARCHAR(200) NOT NULL"));
                // stateAbb holds at most 5 characters and stateCountry at most 20. Longer values
                // are rejected or truncated depending on the server's SQL mode.
                fieldsToCheck.Add(("stateAbb", "VARCHAR(5) NOT NULL"));
                fieldsToCheck.Add(("stateCountry", "VARCHAR(20) NOT NULL"));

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
