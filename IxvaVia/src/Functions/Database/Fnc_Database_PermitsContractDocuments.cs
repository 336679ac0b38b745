/*
 * Adds any of eight document columns missing from permits_contract_documents and reports each
 * column on the console as added or already present. The list is built with Add calls and walked
 * once. For each name, a SHOW COLUMNS lookup decides whether an ALTER TABLE ADD COLUMN follows on
 * the same open connection. Nothing is removed or retyped. The table must already exist, which
 * Fnc_Database_tables arranges by creating it with just an id key.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_PermitsContractDocuments
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        private string tableName = "permits_contract_documents";

        public Fnc_Database_PermitsContractDocuments(string localConnectionString)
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
                fieldsToCheck.Add(("contractClientName", "VARCHAR(200) NOT NULL"));
                // The client code column is capped at 100 characters, half the width of the
                // neighbouring text columns.
                fieldsToCheck.Add(("contractClientCode", "VARCHAR(100) NOT NULL"));
                fieldsToCheck.Add(("contractNumber", "VARCHAR(200) NOT NULL"));
                fieldsToCheck.Add(("contractDocName", "VARCHAR(200) NOT NULL"));
                // contractDBDocName and the following contractDocLoc allow up to 500 characters,
                // more than any other text column here.
                fieldsToCheck.Add(("contractDBDocName", "VARCHAR(500) NOT NULL"));
                fieldsToCheck.Add(("contractDocLoc", "VARCHAR(500) NOT NULL"));
                // Plain DATETIME stores whole seconds, unlike the DATETIME(6) date columns of
                // permits_contract.
                fieldsToCheck.Add(("contractDocDate", "DATETIME NOT NULL"));
                fieldsToCheck.Add(("CreatedBy", "VARCHAR(200) NOT NULL"));

                // The order of the Add calls sets the order in which missing columns are appended
                // to the table, since ADD COLUMN has no FIRST or AFTER clause.
                foreach (var field in fieldsToCheck)
                {
                    // Query to check if the field exists
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";

                    using (var checkFieldCommand = new MySqlCommand(checkFieldQuery, localConnection))
                    {
                        using (MySqlDataReader reader = checkFieldCommand.ExecuteReader())
                        {
                            // No row back means the name is absent; a column whose definition
                            // differs from the listed one still counts as present.
                            if (!reader.HasRows)
                            {
                                // Close the reader before executing the next command
                                reader.Close();

                                // Query to add the field with the specified type
                                string addFieldQuery = $"ALTER TABLE {tableName} ADD COLUMN {field.fieldName} {field.fieldType};";

                                using (var addFieldCommand = new MySqlCommand(addFieldQuery, localConnection))
                                {
                                    // If the table already holds rows, the new NOT NULL VARCHAR
                                    // columns read '' in each of them, since no DEFAULT is given.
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
