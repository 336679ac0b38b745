/*
 * Shows one client's active vehicles in a grid and sends the user to the forms that add or edit
 * them. The constructor reads the database settings, then looks up the client's name for the label
 * and fills the grid, so _configuration has to be set before either query runs. Each query opens
 * its own MySQL connection from the "LocalDb" connection string. The add and return buttons close
 * this window and open the next one as a modal dialog. A double-click reads the chosen row's type
 * from the database and opens the matching tractor or trailer edit form.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Extensions.Configuration;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_ClientsVehicles.xaml
    /// </summary>
    public partial class Frm_ClientsVehicles : Window
    {
        /// <summary>
        /// Built from appsettings.json in the working directory, or from
        /// Functions.Fnc_Global.Configuration when that build throws; every query takes its
        /// "LocalDb" connection string from here.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly int _clientId;
        /// <summary>
        /// Set once by the constructor; it filters the grid query and is handed to both add forms.
        /// </summary>
        private string clientCode;
        /// <summary>
        /// Grid row model, one instance per clients_vehicles row. Every column except id and
        /// IsActive is kept as text, so numbers and dates display as the database returns them. The
        /// state column written by the add form has no property here, so the grid does not show it.
        /// </summary>
        public class ClientVehicle
        {
            /// <summary>
            /// Primary key of the row; the double-click handler uses it to re-read the row and to
            /// open the edit form.
            /// </summary>
            public int id { get; set; }
            public string ClientVehicleType { get; set; }
            public string ClientVehicleUnit { get; set; }
            public string ClientVehicleLeaser { get; set; }
            public string ClientVehicleSubcontractor { get; set; }
            public string ClientVehicleSerialNo { get; set; }
            public string ClientVehicleYear { get; set; }
            public string ClientVehicleMake { get; set; }
            public string ClientVehicleModel { get; set; }
            public string ClientVehicleEquipType { get; set; }
            public string ClientVehiclePlate { get; set; }
            public string ClientVehicleNetMass { get; set; }
            public string ClientVehicleAxleCount { get; set; }
            public string ClientVehicleAxleCombCount { get; set; }
            public string ClientVehicleParcelNo { get; set; }
            public string ClientVehicleGrossMass { get; set; }
            public string ClientVehicleServiceStart { get; set; }
            public string ClientVehicleServiceEnd { get; set; }
            /// <summary>
            /// True for every row LoadClientVehicles loads, since its query keeps only IsActive =
            /// 1.
            /// </summary>
            public bool IsActive { get; set; }
        }

        // Constructeur de Frm_ClientsVehicles avec clientCode passé en paramètre
        public Frm_ClientsVehicles(string clientCode)
        {
            InitializeComponent();
            this.clientCode = clientCode;

            // With optional: true, a missing file gives empty settings instead of an exception; a
            // malformed file throws in Build and ends up in the catch below.
            var builder = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            // Prints the working directory, which is where the JSON file is looked for.
            System.Console.WriteLine(Directory.GetCurrentDirectory());
            try
            {
                _configuration = builder.Build();
                // Affichage des détails de configuration
                foreach (var section in _configuration.GetSection("ConnectionStrings").GetChildren())
                {
                    // Only the names of the connection strings are printed, not their values.
                    System.Console.WriteLine(section.Key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Récupérer le nom du client à partir du clientCode
            string clientName = GetClientName(clientCode);
            // An empty label means the lookup found no client or failed; GetClientName has already
            // shown the message.
            clientNameLbl.Content = clientName;

            // Runs after the name lookup; both use the same configuration and each opens its own
            // connection.
            LoadClientVehicles();
        }

        /// <summary>
        /// Replaces the grid's ItemsSource with this client's active vehicles. The list is built in
        /// full before it is assigned, so if any row fails to read, the catch shows the error and
        /// the grid keeps what it had.
        /// </summary>
        private void LoadClientVehicles()
        {
            try
            {
                using (var conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
                {
                    conn.Open();
                    // Requête avec IsActive=1
                    string query = "SELECT * FROM clients_vehicles WHERE ClientCode = @ClientCode AND IsActive = 1";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@ClientCode", clientCode);

                    // Columns are read by name; a name missing from clients_vehicles throws and
                    // ends the whole load.
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        List<ClientVehicle> vehicles = new List<ClientVehicle>();
                        while (reader.Read())
                        {
                            // ToString turns a NULL column (DBNull) into an empty string, but
                            // Convert.ToInt32 on a NULL id throws and aborts the load.
                            // Convert.ToBoolean maps a stored nonzero value to true and 0 to
                            // false.
                            ClientVehicle vehicle = new ClientVehicle
                            {
                                id = Convert.ToInt32(reader["id"]),
                                ClientVehicleType = reader["ClientVehicleType"].ToString(),
                                ClientVehicleUnit = reader["ClientVehicleUnit"].ToString(),
                                ClientVehicleLeaser = reader["ClientVehicleLeaser"].ToString(),
                                ClientVehicleSubcontractor = reader["ClientVehicleSubcontractor"].ToString(),
                                ClientVehicleSerialNo = reader["ClientVehicleSerialNo"].ToString(),
                                ClientVehicleYear = reader["ClientVehicleYear"].ToString(),
                                ClientVehicleMake = reader["ClientVehicleMake"].ToString(),
                                ClientVehicleModel = reader["ClientVehicleModel"].ToString(),
                                ClientVehicleEquipType = reader["ClientVehicleEquipType"].ToString(),
                                ClientVehiclePlate = reader["ClientVehiclePlate"].ToString(),
                                ClientVehicleNetMass = reader["ClientVehicleNetMass"].ToString(),
                                ClientVehicleAxleCount = reader["ClientVehicleAxleCount"].ToString(),
                                ClientVehicleAxleCombCount = reader["ClientVehicleAxleCombCount"].ToString(),
                                ClientVehicleParcelNo = reader["ClientVehicleParcelNo"].ToString(),
                                ClientVehicleGrossMass = reader["ClientVehicleGrossMass"].ToString(),
                                ClientVehicleServiceStart = reader["ClientVehicleServiceStart"].ToString(),
                                ClientVehicleServiceEnd = reader["ClientVehicleServiceEnd"].ToString(),
                                IsActive = Convert.ToBoolean(reader["IsActive"]),
                            };

                            vehicles.Add(vehicle);
                        }
                        sfDataGrid.ItemsSource = vehicles;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement des véhicules du client : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the clientName of the first clients row with this code. It returns an empty
        /// string when no row matches or the query throws, and shows a message box in both cases. A
        /// row whose clientName is NULL yields DBNull, whose ToString is empty, and shows no
        /// message.
        /// </summary>
        private string GetClientName(string clientCode)
        {
            string clientName = string.Empty;

            using (var conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    conn.Open();
                    string query = "SELECT clientName FROM clients WHERE clientCode = @clientCode";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@clientCode", clientCode);

                    object result = cmd.ExecuteScalar();

                    if (result != null)
                    {
                        clientName = result.ToString();
                    }
                    else
                    {
                        MessageBox.Show("Aucun client trouvé pour le clientCode spécifié.", "Client non trouvé", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nom du client : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Close in finally runs on both success and failure; the using block then
                    // disposes the connection.
                    conn.Close();
                }
            }

            return clientName;
        }


        /// <summary>
        /// Opens a fresh clients list as a modal dialog after closing this window, so this handler
        /// stays blocked until that list is closed.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsLists clientsListsWindow = new Frm_ClientsLists();
            this.Close();
            clientsListsWindow.ShowDialog();
        }

        /// <summary>
        /// Hands the field clientCode to the tractor add form. ShowDialog blocks until that form
        /// closes, and only then does LoadClientVehicles run.
        /// </summary>
        private void btnAddTractor_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsVehiclesAddTractor vehicleAddWindow = new Frm_ClientsVehiclesAddTractor(clientCode);
            this.Close();
            vehicleAddWindow.ShowDialog();
            LoadClientVehicles();
        }

        /// <summary>
        /// A double-click opens the edit form that fits the selected vehicle. Nothing happens when
        /// the sender is not an SfDataGrid, when no row is selected, or when the selection is not a
        /// ClientVehicle.
        /// </summary>
        private void sfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as Syncfusion.UI.Xaml.Grid.SfDataGrid;

            if (dataGrid != null && dataGrid.SelectedItem != null)
            {
                var selectedItem = dataGrid.SelectedItem as ClientVehicle;

                if (selectedItem != null)
                {
                    int idToEdit = selectedItem.id;

                    using (var conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
                    {
                        try
                        {
                            conn.Open();
                            // Récupérer clientCode
                            string clientCodeQuery = "SELECT clientCode FROM clients_vehicles WHERE id = @id";
                            // Client code and type are read again from the database by id rather
                            // than taken from the grid row, so the edit form gets the values
                            // stored at the moment of the click.
                            MySqlCommand clientCodeCmd = new MySqlCommand(clientCodeQuery, conn);
                            clientCodeCmd.Parameters.AddWithValue("@id", idToEdit);
                            object clientCodeResult = clientCodeCmd.ExecuteScalar();

                            // ExecuteScalar returns null only when no row has this id, for example
                            // one deleted after the grid loaded. A row with a NULL client code
                            // returns DBNull, which passes this check and gives an empty code.
                            if (clientCodeResult != null)
                            {
                                // This local hides the field of the same name and is the value
                                // passed to the edit form.
                                string clientCode = clientCodeResult.ToString();
                                // Maintenant récupérer ClientVehicleType
                                string typeQuery = "SELECT ClientVehicleType FROM clients_vehicles WHERE id = @id";
                                MySqlCommand typeCmd = new MySqlCommand(typeQuery, conn);
                                typeCmd.Parameters.AddWithValue("@id", idToEdit);
                                object typeResult = typeCmd.ExecuteScalar();

                                // When no type comes back, no form opens and no message is shown.
                                if (typeResult != null)
                                {
                                    string vehicleType = typeResult.ToString();
                                    // The match is exact and case-sensitive: "Tractor" is the
                                    // value the tractor add form writes, while "tractor" would
                                    // fall through to the unrecognised-type message.
                                    if (vehicleType == "Tractor")
                                    {
                                        Frm_ClientsVehiclesModifyTractor vehicleModifyWindow = new Frm_ClientsVehiclesModifyTractor(idToEdit, clientCode);
                                        this.Close();
                                        vehicleModifyWindow.ShowDialog();
                                        LoadClientVehicles();
                                    }
                                    else if (vehicleType == "Trailer")
                                    {
                                        // Same flow as the tractor branch, opening the trailer
                                        // edit form instead.
                                        Frm_ClientsVehiclesModifyTrailer vehicleModifyWindow = new Frm_ClientsVehiclesModifyTrailer(idToEdit, clientCode);
                                        this.Close();
                                        vehicleModifyWindow.ShowDialog();
                                        LoadClientVehicles();
                                    }
                                    else
                                    {
                                        MessageBox.Show("Le type de véhicule n'est pas reconnu.", "Erreur de type de véhicule", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Le client correspondant à l'ID sélectionné n'a pas de clientCode associé.", "Erreur de clientCode", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Erreur lors de la récupération du clientCode : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as the tractor add button, opening the trailer add form for this client.
        /// </summary>
        private void btnAddTrailer_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsVehiclesAddTrailer vehicleAddWindow = new Frm_ClientsVehiclesAddTrailer(clientCode);
            this.Close();
            vehicleAddWindow.ShowDialog();
            LoadClientVehicles();
        }
    }
}
