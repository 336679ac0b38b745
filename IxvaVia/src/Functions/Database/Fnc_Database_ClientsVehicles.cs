/*
 * Brings the clients_vehicles table up to the 23 columns listed in CheckDatabaseUpdateRequired by
 * adding each one that is missing. Columns that already exist are never altered or dropped. One
 * connection is opened per call, and each listed name gets its own SHOW COLUMNS query, followed by
 * an ALTER TABLE only when that query returns no row. The table must already exist, because MySQL
 * raises an error for SHOW COLUMNS on a missing table; Fnc_Database_tables creates it with just an
 * id column. Running the method again adds nothing and only prints one status line per column.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    public class Fnc_Database_ClientsVehicles
    {
        private readonly IConfiguration _configuration;
        private readonly string _localConnectionString;

        /// <summary>
        /// Interpolated straight into both statements below, so it must match the table name
        /// Fnc_Database_tables creates.
        /// </summary>
        private string tableName = "clients_vehicles";

        public Fnc_Database_ClientsVehicles(string localConnectionString)
        {
            _localConnectionString = localConnectionString;
        }
        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                // Pairs of column name and full column definition; the definition text is pasted
                // after the name in ADD COLUMN. Every entry is VARCHAR(200) except
                // ClientVehicleState (VARCHAR(50)) and IsActive (TINYINT(1)), so year, masses,
                // counts and service dates are held as text. ADD COLUMN without FIRST or AFTER
                // appends at the end, so missing columns land in the table in the order they
                // appear here.
                var fieldsToCheck = new List<(string fieldName, string fieldType)>
                {
                    ("ClientVehicle", "VARCHAR(200) NOT NULL"),
                    ("ClientCode", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleType", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleUnit", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleLeaser", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleSubcontractor", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleSerialNo", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleYear", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleMake", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleModel", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleEquipType", "VARCHAR(200) NOT NULL"),
                    ("ClientVehiclePlate", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleState", "VARCHAR(50) NOT NULL"),
                    ("ClientVehicleNetMass", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleAxleCount", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleAxleCombCount", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleParcelNo", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleGrossMass", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleServiceStart", "VARCHAR(200) NOT NULL"),
                    ("ClientVehicleServiceEnd", "VARCHAR(200) NOT NULL"),
                    ("clientIRPDoc", "VARCHAR(200) NOT NULL"),
                    ("clientIRPDocName", "VARCHAR(200) NOT NULL"),
                    ("IsActive", "TINYINT(1) NOT NULL")
                };

                foreach (var field in fieldsToCheck)
                {
                    // With no % in the pattern, LIKE must match the whole column name, so
                    // 'ClientVehicle' does not match 'ClientVehicleType'.
                    string checkFieldQuery = $"SHOW COLUMNS FROM {tableName} LIKE '{field.fieldName}';";
                    using (var checkFieldCommand = new MySqlCommand(checkFieldQuery, localConnection))
                    {
                        using (MySqlDataReader reader = checkFieldCommand.ExecuteReader())
                        {
                            if (!reader.HasRows)
                            {
                                // The reader has to be closed before the ALTER TABLE runs, because
                                // the connection accepts only one open reader at a time.
                                reader.Close();
                                // On a table that already has rows, a NOT NULL column given no
                                // DEFAULT is filled with the type's implicit value, such as '' for
                                // VARCHAR or 0 for TINYINT.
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
                                reader.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}
