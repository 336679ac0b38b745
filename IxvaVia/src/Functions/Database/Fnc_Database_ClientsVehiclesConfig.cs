/*
 * Adds to clients_vehicles_config whichever of its 81 listed columns are missing, one column at a
 * time, and leaves existing ones untouched. The list holds three identifying columns, then one
 * axle group and five tire groups, each numbered 1 to 13 and each DOUBLE NOT NULL. For each entry,
 * a SHOW COLUMNS query decides whether an ALTER TABLE ADD COLUMN follows. Both statements go over
 * the single connection opened for the call. The table must already exist, as created by
 * Fnc_Database_tables with only an id column, or the first SHOW COLUMNS throws.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_ClientsVehiclesConfig
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        /// <summary>
        /// Target of every statement in the loop; it must equal the name Fnc_Database_tables
        /// creates, or each lookup fails.
        /// </summary>
        private readonly string tableName = "clients_vehicles_config";

        public Fnc_Database_ClientsVehiclesConfig(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }

        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                // Entry count: 3 identifiers + 13 axle columns + 5 tire groups × 13 = 81. On a
                // table holding only id, the first run sends 81 SHOW COLUMNS and 81 ALTER TABLE
                // statements; the next run sends only the 81 checks. Nothing derives these names
                // from a count, so adding a 14th axle means adding an axle14 entry and one entry
                // to each of the five tire groups by hand.
                var fieldsToCheck = new List<(string fieldName, string fieldType)>
                {
                    ("clientId", "VARCHAR(200)"),
                    ("vehicleId", "INT NOT NULL"),
                    ("vehicleNumber", "VARCHAR(200)"),

                    ("axle1", "DOUBLE NOT NULL"),
                    ("axle2", "DOUBLE NOT NULL"),
                    ("axle3", "DOUBLE NOT NULL"),
                    ("axle4", "DOUBLE NOT NULL"),
                    ("axle5", "DOUBLE NOT NULL"),
                    ("axle6", "DOUBLE NOT NULL"),
                    ("axle7", "DOUBLE NOT NULL"),
                    ("axle8", "DOUBLE NOT NULL"),
                    ("axle9", "DOUBLE NOT NULL"),
                    ("axle10", "DOUBLE NOT NULL"),
                    ("axle11", "DOUBLE NOT NULL"),
                    ("axle12", "DOUBLE NOT NULL"),
                    ("axle13", "DOUBLE NOT NULL"),

                    ("tire1Capacity", "DOUBLE NOT NULL"),
                    ("tire2Capacity", "DOUBLE NOT NULL"),
                    ("tire3Capacity", "DOUBLE NOT NULL"),
                    ("tire4Capacity", "DOUBLE NOT NULL"),
                    ("tire5Capacity", "DOUBLE NOT NULL"),
                    ("tire6Capacity", "DOUBLE NOT NULL"),
                    ("tire7Capacity", "DOUBLE NOT NULL"),
                    ("tire8Capacity", "DOUBLE NOT NULL"),
                    ("tire9Capacity", "DOUBLE NOT NULL"),
                    ("tire10Capacity", "DOUBLE NOT NULL"),
                    ("tire11Capacity", "DOUBLE NOT NULL"),
                    ("tire12Capacity", "DOUBLE NOT NULL"),
                    ("tire13Capacity", "DOUBLE NOT NULL"),

                    ("tire1WeighAxle", "DOUBLE NOT NULL"),
                    ("tire2WeighAxle", "DOUBLE NOT NULL"),
                    ("tire3WeighAxle", "DOUBLE NOT NULL"),
                    ("tire4WeighAxle", "DOUBLE NOT NULL"),
                    ("tire5WeighAxle", "DOUBLE NOT NULL"),
                    ("tire6WeighAxle", "DOUBLE NOT NULL"),
                    ("tire7WeighAxle", "DOUBLE NOT NULL"),
                    ("tire8WeighAxle", "DOUBLE NOT NULL"),
                    ("tire9WeighAxle", "DOUBLE NOT NULL"),
                    ("tire10WeighAxle", "DOUBLE NOT NULL"),
                    ("tire11WeighAxle", "DOUBLE NOT NULL"),
                    ("tire12WeighAxle", "DOUBLE NOT NULL"),
                    ("tire13WeighAxle", "DOUBLE NOT NULL"),

                    ("tire1Width", "DOUBLE NOT NULL"),
                    ("tire2Width", "DOUBLE NOT NULL"),
                    ("tire3Width", "DOUBLE NOT NULL"),
                    ("tire4Width", "DOUBLE NOT NULL"),
                    ("tire5Width", "DOUBLE NOT NULL"),
                    ("tire6Width", "DOUBLE NOT NULL"),
                    ("tire7Width", "DOUBLE NOT NULL"),
                    ("tire8Width", "DOUBLE NOT NULL"),
                    ("tire9Width", "DOUBLE NOT NULL"),
                    ("tire10Width", "DOUBLE NOT NULL"),
                    ("tire11Width", "DOUBLE NOT NULL"),
                    ("tire12Width", "DOUBLE NOT NULL"),
                    ("tire13Width", "DOUBLE NOT NULL"),

                    ("tire1RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire2RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire3RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire4RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire5RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire6RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire7RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire8RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire9RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire10RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire11RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire12RequiredWeight", "DOUBLE NOT NULL"),
                    ("tire13RequiredWeight", "DOUBLE NOT NULL"),

                    ("tire1Spreading", "DOUBLE NOT NULL"),
                    ("tire2Spreading", "DOUBLE NOT NULL"),
                    ("tire3Spreading", "DOUBLE NOT NULL"),
                    ("tire4Spreading", "DOUBLE NOT NULL"),
                    ("tire5Spreading", "DOUBLE NOT NULL"),
                    ("tire6Spreading", "DOUBLE NOT NULL"),
                    ("tire7Spreading", "DOUBLE NOT NULL"),
                    ("tire8Spreading", "DOUBLE NOT NULL"),
                    ("tire9Spreading", "DOUBLE NOT NULL"),
                    ("tire10Spreading", "DOUBLE NOT NULL"),
                    ("tire11Spreading", "DOUBLE NOT NULL"),
                    ("tire12Spreading", "DOUBLE NOT NULL"),
                    ("tire13Spreading", "DOUBLE NOT NULL")
                };

                // Entries are processed in list order, and an exception on one stops the loop.
                // Columns added before it stay in place, because MySQL commits each ALTER TABLE on
                // its own.
                foreach (var field in fieldsToCheck)
                {
                    // Query to check if the field exists
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";

                    // Without a % the LIKE pattern must match the whole name, so 'axle1' finds
                    // only axle1 and not axle10 through axle13.
                    using (var checkFieldCommand = new MySqlCommand(checkFieldQuery, localConnection))
                    {
                        // HasRows is true when SHOW COLUMNS returned a row for the name, that is,
                        // when the column already exists.
                        using (MySqlDataReader reader = checkFieldCommand.ExecuteReader())
                        {
                            if (!reader.HasRows)
                            {
                                // Close the reader before executing the next command
                                reader.Close();

                                // Query to add the field with the specified type
                                string addFieldQuery = $"ALTER TABLE {tableName} ADD COLUMN {field.fieldName} {field.fieldType};";

                                // clientId and vehicleNumber are the only listed columns without
                                // NOT NULL, so only they accept NULL. When a table already has
                                // rows, a newly added DOUBLE NOT NULL column reads 0 in those
                                // rows.
                                using (var addFieldCommand = new MySqlCommand(addFieldQuery, localConnection))
                                {
                                    addFieldCommand.ExecuteNonQuery();
                                    Console.WriteLine($"Field '{field.fieldName}' added to table '{tableName}' with type '{field.fieldType}'.");
                                }
                            }
                            else
                            {
                                // An existing column is only reported, never retyped, so changing
                                // a fieldType in the list has no effect once that column exists.
                                // The message echoes the listed type, not the one the table
                                // actually has.
                                Console.WriteLine($"Field '{field.fieldName}' already exists in table '{tableName}' with type '{field.fieldType}'.");
                                // Closing here as well frees the connection for the next entry's
                                // SHOW COLUMNS.
                                reader.Close(); // Don't forget to close the reader here too
                            }
                        }
                    }
                }
            }
        }
    }
}
