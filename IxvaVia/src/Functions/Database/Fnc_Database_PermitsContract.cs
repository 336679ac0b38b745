/*
 * Ensures permits_contract has the ten contract columns listed below, adding each missing one with
 * ALTER TABLE and leaving present ones as they are. One connection serves the whole call. For each
 * column, a SHOW COLUMNS check runs first, and its reader is closed before any ALTER is sent. The
 * table must already have been created, as Fnc_Database_tables does with an id column only.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_PermitsContract
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        /// <summary>
        /// Interpolated into every statement, so it must match the name created by
        /// Fnc_Database_tables.
        /// </summary>
        private string tableName = "permits_contract";

        public Fnc_Database_PermitsContract(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }
        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                // contractDateFrom and contractDateTo are DATETIME(6), which keeps fractional
                // seconds down to microseconds; contractRenew and IsActive are TINYINT(1) flags.
                // The first nine entries appear with the same names and types at the start of
                // permitstemp_contract's list.
                var fieldsToCheck = new List<(string fieldName, string fieldType)>
                {
                    ("contractClient", "VARCHAR(200) NOT NULL"),
                    ("contractClientName", "VARCHAR(200) NOT NULL"),
                    ("contractState", "VARCHAR(200) NOT NULL"),
                    ("contractType", "VARCHAR(200) NOT NULL"),
                    ("contractNumber", "VARCHAR(200) NOT NULL"),
                    ("contractTime", "VARCHAR(200) NOT NULL"),
                    ("contractDateFrom", "DATETIME(6) NOT NULL"),
                    ("contractDateTo", "DATETIME(6) NOT NULL"),
                    ("contractRenew", "TINYINT(1) NOT NULL"),
                    ("IsActive", "TINYINT(1) NOT NULL")
                };

                // A failure on any column throws out of the loop, and the using block closes the
                // connection. ALTERs already run remain applied, since MySQL commits each DDL
                // statement on its own.
                foreach (var field in fieldsToCheck)
                {
                    // Query to check if the field exists
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";

                    // A pattern without % has to match the entire name, so contractDateFrom and
                    // contractDateTo are found separately.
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
                                // The existing column's real definition is not compared with the
                                // listed one; the message only repeats the listed type.
                                reader.Close(); // Don't forget to close the reader here too
                            }
                        }
                    }
                }
            }
        }
    }
}
