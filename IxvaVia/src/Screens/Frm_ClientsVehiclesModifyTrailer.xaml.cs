/*
 * Edits one trailer row of the clients_vehicles table for a client. The constructor first settles
 * the configuration: it uses appsettings.json from the working directory, or the settings loaded
 * at login if reading that file fails. It must do this first because every database method reads
 * the "LocalDb" connection string from it. It then fills the form from the row with the given id
 * and shows the client's name. Loading the row also fills the state combo box before the stored
 * state is selected. Saving writes every field back, sets the type to Trailer and the row active,
 * then returns to the client's vehicle list; each database method opens its own connection and
 * shows errors in a message box instead of throwing.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient; // Import MySQL library
using Microsoft.Extensions.Configuration;
using IxvaVia.General;


namespace IxvaVia.Screens
{
    public partial class Frm_ClientsVehiclesModifyTrailer : Window
    {
        /// <summary>
        /// Assigned once in the constructor and read by every database method for the "LocalDb"
        /// connection string.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used to look up the name shown in the label and passed on to the vehicle list and
        /// configuration windows so they open on the same client.
        /// </summary>
        private string clientCode;
        /// <summary>
        /// Key of the row in clients_vehicles that is loaded and updated; the save button treats 0
        /// as no vehicle selected.
        /// </summary>
        private int id;

        /// <summary>
        /// Both arguments are stored before any loading so the save and navigation handlers can
        /// reuse them later.
        /// </summary>
        public Frm_ClientsVehiclesModifyTrailer( int id, string clientCode)
        {
           
            InitializeComponent();
            this.clientCode = clientCode;
            this.id = id;
            btnUpdate.Content = AppUtils.ButtonModifyContent;
            // Setup configuration for appsettings.json
            var builder = new ConfigurationBuilder()
           .SetBasePath(System.IO.Directory.GetCurrentDirectory())
           .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            // Prints the working directory, which is the folder searched for appsettings.json.
            Console.WriteLine(System.IO.Directory.GetCurrentDirectory());
            try
            {
                // The JSON file is optional, so a missing appsettings.json builds an empty
                // configuration without throwing, and every GetConnectionString("LocalDb") below
                // then returns null. If Build itself throws, the catch takes the login's settings.
                _configuration = builder.Build();

                // A missing ConnectionStrings section yields an empty section, so the loop below
                // prints nothing and no error is raised.
                var configSection = _configuration.GetSection("ConnectionStrings");
                foreach (var child in configSection.GetChildren())
                {
                    // Lists each connection string name with its value.
                    Console.WriteLine($"{child.Key}: {child.Value}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.Message,
                                 "Erreur de chargement",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Must run after _configuration is assigned above, since it opens a connection from
            // it.
            PopulateFieldsFromDatabase(id); // Appeler la méthode pour remplir les champs
            
            // Récupérer et afficher le nom du client dans le Label clientNameLbl
            string clientName = GetClientName(clientCode);
            // Shows an empty label when the lookup found no client or failed.
            clientNameLbl.Content = clientName;
        }
        private string GetClientName(string clientCode)
        {
            // Stays empty and is returned as is when no row matches or the query throws.
            string clientName = string.Empty;

            using (var connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    
                    connection.Open();

            // Requête pour obtenir le nom du client
            string clientQuery = "SELECT clientName FROM clients WHERE clientCode = @clientCode";

                    var command = new MySqlCommand(clientQuery, connection);
                    command.Parameters.AddWithValue("@clientCode", clientCode);
                    
                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // matches. If several clients share the code, only the first row counts.
                    object clientResult = command.ExecuteScalar();

                    
                    // A client row whose clientName is NULL gives DBNull rather than null, so it
                    // takes this branch. Its ToString yields an empty name and no message appears.
                    if (clientResult != null)
                    {
                        clientName = clientResult.ToString();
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
                    connection.Close();
                }
            }

            return clientName;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // An id of 0 means no vehicle was chosen, so nothing is written and the user is told
            // to select one.
            if (id != 0)
            {
                string unit = unitTxtBx.Text;
                string locateur = locateurTxtBx.Text;
                string sousTraitant = sousTraitantTxtBx.Text;
                string serialNo = serialNoTxtBx.Text;
                string year = yearTxtBx.Text;
                string make = makeTxtBx.Text;
                string model = modelTxtBx.Text;
                string equipType = equipTypeTxtBx.Text;
                string plaque = plaqueTxtBx.Text;
                // The combo box text is the selected state name, the same string that was loaded
                // from permits_state.
                string state = stateCbx.Text;
                string masseNette = masseNetteTxtBx.Text;
                string nbAxle = nbAxleTxtBx.Text;
                string nbAxleComb = nbAxleCombTxtBx.Text;

                // Call the method to update the vehicle for the client. When it fails, the error
                // has been shown and the form stays open.
                if (!UpdateVehicleForClient(id, unit, locateur, sousTraitant, serialNo, year, make, model, equipType, plaque, state, masseNette, nbAxle, nbAxleComb))
                {
                    return;
                }
                MessageBox.Show("L'unité a bien été modifié.");
                // ShowDialog blocks until the list window closes, so this window stays open
                // beneath it and only closes afterwards.
                Frm_ClientsVehicles clientVehicles = new Frm_ClientsVehicles(clientCode);
                clientVehicles.ShowDialog();
                this.Close();
            }
            else
            {
                MessageBox.Show("Veuillez sélectionner un véhicule à mettre à jour.", "Erreur de sélection", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Overwrites every editable column of the row with the given values. An id matching no row
        /// updates nothing and raises no error. Returns false when the update failed.
        /// </summary>
        private bool UpdateVehicleForClient(int id, string unit, string locateur, string sousTraitant, string serialNo, string year, string make, string model, string equipType, string plaque, string state, string masseNette, string nbAxle, string nbAxleComb)
        {
            using (var connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();

            // Créer la requête de mise à jour
            string query = "UPDATE clients_vehicles \r\n                          SET ClientVehicleType = @VehicleType, \r\n                              ClientVehicleUnit = @Unit, \r\n                              ClientVehicleLeaser = @Locateur, \r\n                              ClientVehicleSubcontractor = @SousTraitant, \r\n                              ClientVehicleSerialNo = @SerialNo, \r\n                              ClientVehicleYear = @Year, \r\n                              ClientVehicleMake = @Make, \r\n                              ClientVehicleModel = @Model, \r\n                              ClientVehicleEquipType = @EquipType, \r\n                              ClientVehiclePlate = @Plaque, \r\n                              ClientVehicleState = @State,\r\n                              ClientVehicleNetMass = @MasseNette, \r\n                              ClientVehicleAxleCount = @NbAxle, \r\n                              ClientVehicleAxleCombCount = @NbAxleComb, \r\n                              IsActive = @IsActive\r\n                          WHERE id = @Id";

                    // The type is always written as Trailer, whatever the row held before, so
                    // saving here turns any vehicle row into a trailer.
                    var command = new MySqlCommand(query, connection);

                    // Ajouter les paramètres à la requête
                    command.Parameters.AddWithValue("@VehicleType", "Trailer");
                    // Text boxes never return null, so a cleared field is stored as an empty
                    // string rather than NULL.
                    command.Parameters.AddWithValue("@Unit", unit);
                    command.Parameters.AddWithValue("@Locateur", locateur);
                    command.Parameters.AddWithValue("@SousTraitant", sousTraitant);
                    command.Parameters.AddWithValue("@SerialNo", serialNo);
                    command.Parameters.AddWithValue("@Year", year);
                    command.Parameters.AddWithValue("@Make", make);
                    command.Parameters.AddWithValue("@Model", model);
                    command.Parameters.AddWithValue("@EquipType", equipType);
                    command.Parameters.AddWithValue("@Plaque", plaque);
                    command.Parameters.AddWithValue("@State", state);
                    command.Parameters.AddWithValue("@MasseNette", masseNette);
                    command.Parameters.AddWithValue("@NbAxle", nbAxle);
                    command.Parameters.AddWithValue("@NbAxleComb", nbAxleComb);
                    // Every save marks the row active again, even if it had been deactivated
                    // elsewhere.
                    command.Parameters.AddWithValue("@IsActive", true);
                    command.Parameters.AddWithValue("@Id", id);

                    // Exécuter la requête
                    command.ExecuteNonQuery();
                    // True only means no exception was raised. The affected-row count from
                    // ExecuteNonQuery is ignored, so an update that changed no row also returns
                    // true.
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la mise à jour du véhicule : " + ex.Message,
                                     "Erreur de mise à jour",
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    // Runs before the true or false result reaches the caller, whichever branch
                    // returned.
                    connection.Close(); // Fermer la connexion
                }
            }
        }
        public void PopulateFieldsFromDatabase(int vehicleId)
        {
                 
            // Public, so it may be called again after construction; each call reloads the state
            // list and resets every field from the database.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    
                    connection.Open();

                    // Selects by id alone; the vehicle type is not checked, so any vehicle row
                    // with that id is loaded into the form.
                    string vehicleQuery = "SELECT * FROM clients_vehicles WHERE id = @id";

                    MySqlCommand vehicleCommand = new MySqlCommand(vehicleQuery, connection);
                    vehicleCommand.Parameters.AddWithValue("@id", vehicleId);

                    MySqlDataReader vehicleReader = vehicleCommand.ExecuteReader();

                    
                    // When no row matches, the fields keep their designer values and the state
                    // list is not loaded at all.
                    if (vehicleReader.Read())
                    {
                        // Remplir les champs avec les valeurs issues de la base de données
                        string unit = vehicleReader["ClientVehicleUnit"].ToString();
                        // NULL columns come back as DBNull, whose ToString is an empty string, so
                        // those fields show blank.
                        string locateur = vehicleReader["ClientVehicleLeaser"].ToString();
                        string sousTraitant = vehicleReader["ClientVehicleSubcontractor"].ToString();
                        string serialNo = vehicleReader["ClientVehicleSerialNo"].ToString();
                        string year = vehicleReader["ClientVehicleYear"].ToString();
                        string make = vehicleReader["ClientVehicleMake"].ToString();
                        string model = vehicleReader["ClientVehicleModel"].ToString();
                        string equipType = vehicleReader["ClientVehicleEquipType"].ToString();
                        string plaque = vehicleReader["ClientVehiclePlate"].ToString();
                        string state = vehicleReader["ClientVehicleState"].ToString();
                        string masseNette = vehicleReader["ClientVehicleNetMass"].ToString();
                        string nbAxle = vehicleReader["ClientVehicleAxleCount"].ToString();
                        string nbAxleComb = vehicleReader["ClientVehicleAxleCombCount"].ToString();

                        // Assigner ces valeurs aux TextBox ou ComboBox correspondants
                        unitTxtBx.Text = unit;
                        locateurTxtBx.Text = locateur;
                        sousTraitantTxtBx.Text = sousTraitant;
                        serialNoTxtBx.Text = serialNo;
                        yearTxtBx.Text = year;
                        makeTxtBx.Text = make;
                        modelTxtBx.Text = model;
                        equipTypeTxtBx.Text = equipType;
                        plaqueTxtBx.Text = plaque;
                        masseNetteTxtBx.Text = masseNette;
                        nbAxleTxtBx.Text = nbAxle;
                        nbAxleCombTxtBx.Text = nbAxleComb;
                        // The list is loaded on a separate connection while this reader is still
                        // open on the first. It must be filled before SelectedItem is set, because
                        // the selection is matched among the existing items.
                        LoadPermitsStateCbx();
                        // Items are plain strings, so the stored name must match one exactly; for
                        // example a stored "Ontario" selects the "Ontario" item. A name not in the
                        // list leaves nothing selected.
                        stateCbx.SelectedItem = state;
                    }

                    // Fermer le DataReader
                    vehicleReader.Close();

                }
                catch (Exception ex)
                {
                    // An error part way through leaves the fields already assigned filled and the
                    // rest unchanged.
                    MessageBox.Show("Erreur lors de la récupération des données du véhicule : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    
                    connection.Close();
                }
            }

        }
        // Méthode pour récupérer les données de PermitsState (états/provinces) et les mettre la combobox
        private void LoadPermitsStateCbx()
        {
            // Opens its own connection, independent of any reader open on the caller's connection.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // Requête SQL pour récupérer les noms des états/provinces
                    string query = @"
                            SELECT * 
                            FROM permits_state 
                            ORDER BY 
                                CASE 
                                    WHEN stateCountry = 'Canada' THEN 1 
                                    WHEN stateCountry = 'USA' THEN 2 
                                    ELSE 3 
                                END, 
                                stateName ASC";
                    // The query sorts Canadian states first, then USA, then all other countries,
                    // each group alphabetically by stateName. For example, Alberta and Québec come
                    // before Alaska and Texas.
                    connection.Open(); // Connexion à la base de données

                    MySqlCommand permitStateCommand = new MySqlCommand(query, connection);

                    // Exécute la requête et lit les résultats
                    MySqlDataReader reader = permitStateCommand.ExecuteReader();
                    
                    // Ajoute les états/provinces dans la combobox
                    stateCbx.Items.Clear(); // Vider les anciens éléments de la combobox
                    // The items were cleared just above, so repeated calls replace the list
                    // instead of appending duplicates.
                    while (reader.Read())
                    {
                        // Only the name is kept as the item, which is why selection and saving
                        // both work on state names.
                        stateCbx.Items.Add(reader["stateName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    // On failure the combo box may be empty or hold only the rows read before the
                    // error.
                    MessageBox.Show("Erreur lors de la récupération des données des états/provinces : " + ex.Message,
                                     "Erreur de connexion",
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Same order as after a save: the list opens modally and this window closes only once
            // the list is closed.
            Frm_ClientsVehicles clientVehicles = new Frm_ClientsVehicles(clientCode);
            clientVehicles.ShowDialog();
            this.Close();
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // Receives both the client code and the vehicle id so it can work on this same
            // vehicle.
            Frm_ClientsVehiclesConfiguration configWindow = new Frm_ClientsVehiclesConfiguration(clientCode, id);
            // Unlike the return path, this window closes first and the configuration window is
            // then shown without blocking.
            this.Close();
            configWindow.Show();
        }
    }
}
