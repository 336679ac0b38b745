/*
 * Edits the set-up of one vehicle as 13 grid rows, one per position. Each row holds six values,
 * and each value maps to a column of clients_vehicles_config named from a template in
 * PositionColumns. The constructor builds the rows, fills the client and unit labels, and copies
 * any saved row into the rows before binding the grid. Saving commits the pending edit, turns
 * every cell into a number and then updates the vehicle's row or inserts one; the column names are
 * taken from the parameter names. Return reopens the trailer editor for the same vehicle.
 */
using IxvaVia.Functions;
using IxvaVia.General;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Axle and tire set-up of one vehicle, stored in clients_vehicles_config under its
    /// clients_vehicles id.
    /// </summary>
    public partial class Frm_ClientsVehiclesConfiguration : Window
    {
        /// <summary>
        /// Positions run from 1 to 13. With six templates each, that gives 78 per-position columns
        /// to read and write.
        /// </summary>
        private const int PositionCount = 13;

        /// <summary>
        /// Column of clients_vehicles_config for each value of a position, with {0} for the position.
        /// </summary>
        private static readonly string[] PositionColumns =
        {
            "axle{0}", "tire{0}Capacity", "tire{0}WeighAxle", "tire{0}Width", "tire{0}RequiredWeight", "tire{0}Spreading"
        };

        private readonly IConfiguration _configuration;
        private readonly string clientCode;
        /// <summary>
        /// The clients_vehicles id of the vehicle, which is also the vehicleId key of its
        /// configuration row.
        /// </summary>
        private readonly int id;
        /// <summary>
        /// The grid edits these same objects, and btnUpdate_Click reads them back, so the shown
        /// rows and the saved values are one list.
        /// </summary>
        private readonly List<AxleConfiguration> positions;

        /// <summary>
        /// One row of the grid. The values stay text until saved, so that a wrong entry can be
        /// refused with a message.
        /// </summary>
        public class AxleConfiguration
        {
            public int Position { get; set; }
            public string Axle { get; set; }
            public string TireCapacity { get; set; }
            public string TireWeighAxle { get; set; }
            public string TireWidth { get; set; }
            public string TireRequiredWeight { get; set; }
            public string TireSpreading { get; set; }

            /// <summary>
            /// The order must match PositionColumns, because btnUpdate_Click pairs values[column]
            /// with PositionColumns[column].
            /// </summary>
            public string[] Values => new[] { Axle, TireCapacity, TireWeighAxle, TireWidth, TireRequiredWeight, TireSpreading };
        }

        public Frm_ClientsVehiclesConfiguration(string clientCode, int id)
        {
            InitializeComponent();
            this.clientCode = clientCode;
            this.id = id;
            btnUpdate.Content = AppUtils.ButtonModifyContent;

            // The configuration is initialized before it is read, and both loads below need its
            // LocalDb connection string.
            Fnc_Global.InitializeConfiguration();
            _configuration = Fnc_Global.Configuration;

            // Rows start with null values. A vehicle with no saved configuration keeps them, and
            // saving turns them into 0.
            positions = Enumerable.Range(1, PositionCount).Select(n => new AxleConfiguration { Position = n }).ToList();
            LoadVehicleInfo();
            LoadConfiguration();
            configDtGrid.ItemsSource = positions;
        }

        // Affiche le nom du client et l'unité du véhicule
        private void LoadVehicleInfo()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    // Two scalar subqueries in one SELECT always return exactly one row. A missing
                    // client or vehicle comes back as NULL in that row instead of as no row.
                    MySqlCommand cmd = new MySqlCommand(@"SELECT
                            (SELECT clientName FROM clients WHERE clientCode = @clientCode) AS clientName,
                            (SELECT ClientVehicleUnit FROM clients_vehicles WHERE id = @id) AS unit", connection);
                    cmd.Parameters.AddWithValue("@clientCode", clientCode);
                    cmd.Parameters.AddWithValue("@id", id);

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // The row always exists. A NULL value reads as DBNull, whose ToString
                        // gives an empty label.
                        reader.Read();
                        clientNameLbl.Content = reader["clientName"].ToString();
                        unitLbl.Content = reader["unit"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du véhicule : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // Remplit les positions depuis la configuration enregistrée, s'il y en a une
        private void LoadConfiguration()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT * FROM clients_vehicles_config WHERE vehicleId = @vehicleId", connection);
                    cmd.Parameters.AddWithValue("@vehicleId", id);

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // With no saved row, every position keeps the nulls it was built with.
                        if (reader.Read())
                        {
                            foreach (AxleConfiguration position in positions)
                            {
                                // Builds the column name from the template and the position. For
                                // example, position 4 with column 1 gives tire4Capacity. A NULL
                                // column becomes an empty string.
                                string Read(int column) => reader[string.Format(PositionColumns[column], position.Position)].ToString();
                                position.Axle = Read(0);
                                position.TireCapacity = Read(1);
                                position.TireWeighAxle = Read(2);
                                position.TireWidth = Read(3);
                                position.TireRequiredWeight = Read(4);
                                position.TireSpreading = Read(5);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération de la configuration du véhicule : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // A cell still being edited is written to its row first.
            configDtGrid.CommitEdit(DataGridEditingUnit.Row, true);

            // These names double as column names in SaveConfiguration. @clientId carries the
            // client code, not a number, and the vehicle number is whatever text unitLbl shows.
            var parameters = new List<MySqlParameter>
            {
                new MySqlParameter("@clientId", clientCode),
                new MySqlParameter("@vehicleId", id),
                new MySqlParameter("@vehicleNumber", unitLbl.Content?.ToString())
            };

            foreach (AxleConfiguration position in positions)
            {
                string[] values = position.Values;
                for (int column = 0; column < PositionColumns.Length; column++)
                {
                    // Une case vide vaut 0.
                    double value = 0;
                    // TryParse uses the current culture's number format. The first cell it refuses
                    // stops the whole save before anything is written, so a save is all or
                    // nothing.
                    if (!string.IsNullOrWhiteSpace(values[column]) && !double.TryParse(values[column], out value))
                    {
                        MessageBox.Show($"La valeur « {values[column]} » de la position {position.Position} n'est pas un nombre.", "Valeur invalide", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // For example, position 2 with column 3 gives the parameter @tire2Width with
                    // the parsed number.
                    parameters.Add(new MySqlParameter("@" + string.Format(PositionColumns[column], position.Position), value));
                }
            }

            SaveConfiguration(parameters);
        }

        // Met à jour la configuration du véhicule, ou l'ajoute s'il n'en a pas encore
        private void SaveConfiguration(List<MySqlParameter> parameters)
        {
            // Stripping the @ turns every parameter name into its column. For example, @tire2Width
            // becomes tire2Width, and vehicleId, clientId and vehicleNumber come out the same way.
            List<string> columns = parameters.Select(p => p.ParameterName.Substring(1)).ToList();

            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand countCmd = new MySqlCommand("SELECT COUNT(*) FROM clients_vehicles_config WHERE vehicleId = @vehicleId", connection);
                    countCmd.Parameters.AddWithValue("@vehicleId", id);
                    // The count only chooses between update and insert. If more than one row had
                    // this vehicleId, the UPDATE would change them all.
                    bool exists = Convert.ToInt32(countCmd.ExecuteScalar()) > 0;

                    // vehicleId is among the columns, so the UPDATE also sets it to its own value.
                    // The WHERE reuses the same @vehicleId parameter.
                    string query = exists
                        ? $"UPDATE clients_vehicles_config SET {string.Join(", ", columns.Select(c => $"{c} = @{c}"))} WHERE vehicleId = @vehicleId"
                        : $"INSERT INTO clients_vehicles_config ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";

                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    cmd.ExecuteNonQuery();

                    // The message follows any run that does not throw, whatever ExecuteNonQuery
                    // returns, and the window stays open.
                    MessageBox.Show("La configuration du véhicule a bien été enregistrée.", "Enregistrement réussi", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'enregistrement de la configuration du véhicule : " + ex.Message, "Erreur d'enregistrement", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // The trailer editor takes the id first and then the client code, the reverse of this
            // constructor's order.
            Frm_ClientsVehiclesModifyTrailer modifyTrailer = new Frm_ClientsVehiclesModifyTrailer(id, clientCode);
            this.Close();
            modifyTrailer.Show();
        }
    }
}
