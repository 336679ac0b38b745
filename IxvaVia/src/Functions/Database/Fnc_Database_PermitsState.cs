/*
 * Runs in two phases on one connection. First comes the three-column check-and-add loop shared
 * with the other table classes, then a COUNT(*) decides whether to seed the table. The phases must
 * stay in this order, because the seeding INSERT names stateName, stateAbb and stateCountry, which
 * a table created by Fnc_Database_tables with only an id column does not yet have. The seed list
 * is a static field holding 13 Canadian and 50 US entries, 63 rows in all, with names written in
 * French.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IxvaVia.Functions.Database
{
    /// <summary>
    /// Adds any missing columns to permits_state and leaves existing columns unchanged. There is no
    /// IsActive column here. An empty table then receives the provinces, territories and states
    /// that ship with the program.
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
        public void CheckDatabaseUpdateRequired()
        {
            using (var localConnection = new MySqlConnection(_localConnectionString))
            {
                localConnection.Open();

                var fieldsToCheck = new List<(string fieldName, string fieldType)>();

                // Define the fields and their expected types
                fieldsToCheck.Add(("stateName", "VARCHAR(200) NOT NULL"));
                // Every seeded abbreviation is two letters, within the limit of 5.
                fieldsToCheck.Add(("stateAbb", "VARCHAR(5) NOT NULL"));
                // The longest seeded country value has six characters, within the limit of 20.
                fieldsToCheck.Add(("stateCountry", "VARCHAR(20) NOT NULL"));

                // A missing column is appended even when the table already holds rows; a new NOT
                // NULL VARCHAR column then reads '' in each of them.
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

                // Rows already present, even a partial list, are left as they are.
                using (var countCommand = new MySqlCommand($"SELECT COUNT(*) FROM {tableName};", localConnection))
                {
                    // COUNT(*) comes back as a 64-bit integer, and a direct (int) cast of that
                    // boxed value would throw, so Convert.ToInt32 is used. Only a count of exactly
                    // 0 leads to the 63 inserts.
                    if (Convert.ToInt32(countCommand.ExecuteScalar()) == 0)
                    {
                        // Each entry is inserted by its own command, with no transaction around
                        // the loop. If one fails, the rows already written remain, the count is
                        // then above 0, and later runs will not add the rest.
                        foreach (var state in statesToInsert)
                        {
                            string insertStateQuery = $"INSERT INTO {tableName} (stateName, stateAbb, stateCountry) VALUES (@stateName, @stateAbb, @stateCountry);";

                            using (var insertStateCommand = new MySqlCommand(insertStateQuery, localConnection))
                            {
                                // The three values are bound as parameters, so the query text
                                // stays the same for every entry and quotes or hyphens in names
                                // need no escaping.
                                insertStateCommand.Parameters.AddWithValue("@stateName", state.stateName);
                                insertStateCommand.Parameters.AddWithValue("@stateAbb", state.stateAbb);
                                insertStateCommand.Parameters.AddWithValue("@stateCountry", state.stateCountry);
                                insertStateCommand.ExecuteNonQuery();
                            }
                        }
                        // Prints the list size, 63, not a count of confirmed rows. The line is
                        // reached only when every INSERT succeeded, since any failure throws
                        // before it.
                        Console.WriteLine($"{statesToInsert.Count} states added to table '{tableName}'.");
                    }
                }
            }
        }

        // stateCountry is 'Canada' or 'USA', the two values the state lists sort on.
        private static readonly List<(string stateName, string stateAbb, string stateCountry)> statesToInsert = new List<(string, string, string)>
        {
            ("Alberta", "AB", "Canada"), ("Colombie-Britannique", "BC", "Canada"), ("Île-du-Prince-Édouard", "PE", "Canada"),
            ("Manitoba", "MB", "Canada"), ("Nouveau-Brunswick", "NB", "Canada"), ("Nouvelle-Écosse", "NS", "Canada"),
            ("Nunavut", "NU", "Canada"), ("Ontario", "ON", "Canada"), ("Québec", "QC", "Canada"),
            ("Saskatchewan", "SK", "Canada"), ("Terre-Neuve-et-Labrador", "NL", "Canada"), ("Territoires du Nord-Ouest", "NT", "Canada"),
            ("Yukon", "YT", "Canada"),
            ("Alabama", "AL", "USA"), ("Alaska", "AK", "USA"), ("Arizona", "AZ", "USA"), ("Arkansas", "AR", "USA"),
            ("Californie", "CA", "USA"), ("Caroline du Nord", "NC", "USA"), ("Caroline du Sud", "SC", "USA"), ("Colorado", "CO", "USA"),
            ("Connecticut", "CT", "USA"), ("Dakota du Nord", "ND", "USA"), ("Dakota du Sud", "SD", "USA"), ("Delaware", "DE", "USA"),
            ("Floride", "FL", "USA"), ("Géorgie", "GA", "USA"), ("Hawaï", "HI", "USA"), ("Idaho", "ID", "USA"),
            ("Illinois", "IL", "USA"), ("Indiana", "IN", "USA"), ("Iowa", "IA", "USA"), ("Kansas", "KS", "USA"),
            ("Kentucky", "KY", "USA"), ("Louisiane", "LA", "USA"), ("Maine", "ME", "USA"), ("Maryland", "MD", "USA"),
            ("Massachusetts", "MA", "USA"), ("Michigan", "MI", "USA"), ("Minnesota", "MN", "USA"), ("Mississippi", "MS", "USA"),
            ("Missouri", "MO", "USA"), ("Montana", "MT", "USA"), ("Nebraska", "NE", "USA"), ("Nevada", "NV", "USA"),
            ("New Hampshire", "NH", "USA"), ("New Jersey", "NJ", "USA"), ("New York", "NY", "USA"), ("Nouveau-Mexique", "NM", "USA"),
            ("Ohio", "OH", "USA"), ("Oklahoma", "OK", "USA"), ("Oregon", "OR", "USA"), ("Pennsylvanie", "PA", "USA"),
            ("Rhode Island", "RI", "USA"), ("Tennessee", "TN", "USA"), ("Texas", "TX", "USA"), ("Utah", "UT", "USA"),
            ("Vermont", "VT", "USA"), ("Virginie", "VA", "USA"), ("Virginie-Occidentale", "WV", "USA"), ("Washington", "WA", "USA"),
            ("Wisconsin", "WI", "USA"), ("Wyoming", "WY", "USA")
        };
    }
}
