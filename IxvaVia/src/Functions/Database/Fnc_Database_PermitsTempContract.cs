/*
 * Keeps permitstemp_contract supplied with sixteen columns: the nine contract columns also used by
 * permits_contract, six contractTemp columns that mix TINYINT(1) flags with DATETIME(6) dates, and
 * IsActive. Each listed name is looked up with SHOW COLUMNS. If no row comes back, it is added
 * with ALTER TABLE on the same connection after the lookup's reader is closed. Existing columns
 * are left unchanged, so reruns only print status lines. The table must already exist;
 * Fnc_Database_tables creates it with an id key only.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_PermitsTempContract
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        /// <summary>
        /// Spelled without an underscore between permits and temp, matching the entry in
        /// Fnc_Database_tables; renaming one without the other leaves this class querying a table
        /// that does not exist.
        /// </summary>
        private string tableName = "permitstemp_contract";

        public Fnc_Database_PermitsTempContract(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }

        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                // Missing columns are appended at the end in list order. contractTempOrder and
                // contractTempReceived each sit next to a matching date column;
                // contractTempInvoiceMade has no date, and contractTempOrderStartedDate has no
                // flag.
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
                    ("contractTempOrder", "TINYINT(1) NOT NULL"),
                    ("contractTempOrderDate", "DATETIME(6) NOT NULL"),
                    ("contractTempReceived", "TINYINT(1) NOT NULL"),
                    ("contractTempReceivedDate", "DATETIME(6) NOT NULL"),
                    ("contractTempInvoiceMade", "TINYINT(1) NOT NULL"),
                    ("contractTempOrderStartedDate", "DATETIME(6) NOT NULL"),
                    ("IsActive", "TINYINT(1) NOT NULL")
                };

                // An exception from any query leaves the loop. ALTERs already run stay in effect,
                // because MySQL commits each DDL statement on its own.
                foreach (var field in fieldsToCheck)
                {
                    // Query to check if the field exists
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";

                    // Without a % the pattern must match the full name, so contractTempOrder is
                    // not matched by contractTempOrderDate or contractTempOrderStartedDate.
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
                                    // The console output is the only record of what changed; the
                                    // method returns nothing to its caller.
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
