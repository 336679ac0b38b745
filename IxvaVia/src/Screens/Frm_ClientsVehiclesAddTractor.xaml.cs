/*
 * Collects a new tractor for one client and stores it in clients_vehicles. The constructor loads
 * the database settings, shows the client's name and then fills the state combo box from
 * permits_state; both queries need _configuration, so it is built first. btnAdd_Click checks four
 * required fields, trims every entry and passes them to InsertVehicleForClient, which writes the
 * row with type "Tractor" and IsActive true. Only after a successful insert does the form open a
 * fresh vehicle list for the same client and close itself. The return button reopens that list
 * without saving.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;
using Microsoft.Extensions.Configuration;
using System.Windows.Controls;
using System.IO;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_ClientsVehiclesAddTractor.xaml
    /// </summary>
    public partial class Frm_ClientsVehiclesAddTractor : Window
    {
        /// <summary>
        /// Same source as in the vehicle list: appsettings.json in the working directory, or the
        /// global configuration when the build throws.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Client the new tractor belongs to; it is written into the ClientCode column and passed
        /// back to the list window.
        /// </summary>
        private string clientCode;
        // Constructeur avec clientCode passé en paramètre
        public Frm_ClientsVehiclesAddTractor(string clientCode)
        {
            InitializeComponent();
            this.clientCode = clientCode;

            // Because the file is optional, a missing appsettings.json yields empty settings
            // rather than an error.
            var builder = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            try
            {
                _configuration = builder.Build();
                // Affichage des détails de configuration
                foreach (var section in _configuration.GetSection("ConnectionStrings").GetChildren())
                {
                    // Prints connection-string names only, not their values.
                    Console.WriteLine(section.Key);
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
            // Stays empty when no client matches or the lookup fails; GetClientName has already
            // shown why.
            clientNameLbl.Content = clientName;

            // Runs last in the constructor, once the configuration and client name are in place.
            LoadPermitsStateCbx();
        }

        // Méthode pour récupérer le nom du client à partir du code du client
        private string GetClientName(string clientCode)
        {
            // Returns the first matching clientName or an empty string, and shows a message when
            // no row matches or the query throws.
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
                    conn.Close();
                }
            }

            return clientName;
        }

        /// <summary>
        /// Nothing is written unless unit, year, make and model hold text. Whitespace-only counts
        /// as empty, so a unit of "  " shows the warning and the handler returns.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation des champs obligatoires
                if (string.IsNullOrWhiteSpace(unitTxtBx.Text) ||
                    string.IsNullOrWhiteSpace(yearTxtBx.Text) ||
                    string.IsNullOrWhiteSpace(makeTxtBx.Text) ||
                    string.IsNullOrWhiteSpace(modelTxtBx.Text))
                {
                    MessageBox.Show("Veuillez remplir tous les champs obligatoires.", "Champs requis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Every value is trimmed before saving. None is checked for number or date format
                // here, so year, masses, axle counts and service dates go to the database as
                // typed.
                string unit = unitTxtBx.Text.Trim();
                string locateur = locateurTxtBx.Text.Trim();
                string sousTraitant = sousTraitantTxtBx.Text.Trim();
                string serialNo = serialNoTxtBx.Text.Trim();
                string year = yearTxtBx.Text.Trim();
                string make = makeTxtBx.Text.Trim();
                string model = modelTxtBx.Text.Trim();
                string equipType = equipTypeTxtBx.Text.Trim();
                string plaque = plaqueTxtBx.Text.Trim();
                // Null when no state is selected, because of the ?. operator.
                string state = stateCbx.SelectedItem?.ToString();
                string masseNette = masseNetteTxtBx.Text.Trim();
                string nbAxle = nbAxleTxtBx.Text.Trim();
                string nbAxleComb = nbAxleCombTxtBx.Text.Trim();
                string noParc = noParcTxtBx.Text.Trim();
                string grMasse = grMasseTxtBx.Text.Trim();
                string debutServ = debutServTxtBx.Text.Trim();
                string finServ = finServTxtBx.Text.Trim();

                // Insertion des données dans la base de données. When it fails, the error has been
                // shown and the form stays open with what was typed.
                if (!InsertVehicleForClient(unit, locateur, sousTraitant, serialNo, year, make, model, equipType, plaque, state, masseNette, nbAxle, nbAxleComb, noParc, grMasse, debutServ, finServ))
                {
                    return;
                }

                // Affichage du message de succès et fermeture de la fenêtre
                MessageBox.Show("Véhicule ajouté avec succès!", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);

                // Clear the input fields
                ClearInputFields();

                // The list opens with Show, not ShowDialog, so this handler carries on and closes
                // the form right away.
                Frm_ClientsVehicles clientVehicleListsWindow = new Frm_ClientsVehicles(clientCode);
                clientVehicleListsWindow.Show();
                this.Close();

                //Clear the input fields
                ClearInputFields();
            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the insert, such as one thrown while building the
                // new list window; errors from the insert itself are handled inside
                // InsertVehicleForClient.
                MessageBox.Show("Erreur lors de l'ajout du véhicule : " + ex.Message, "Erreur d'ajout", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Méthode pour insérer un véhicule et lier au client
        private bool InsertVehicleForClient(string unit, string locateur, string sousTraitant, string serialNo, string year, string make, string model, string equipType, string plaque, string state, string masseNette, string nbAxle, string nbAxleComb, string noParc, string grMasse, string debutServ, string finServ)
        {
            // Inserts one clients_vehicles row for the field clientCode and returns true, or shows
            // the error and returns false. IsActive is set to true, so the new row passes the
            // list's IsActive = 1 filter.
            using (var conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    conn.Open();
                    string query = @"INSERT INTO clients_vehicles (ClientVehicleType, ClientCode, ClientVehicleUnit, ClientVehicleLeaser, ClientVehicleSubcontractor, ClientVehicleSerialNo, ClientVehicleYear, ClientVehicleMake, ClientVehicleModel, ClientVehicleEquipType, ClientVehiclePlate, ClientVehicleState, ClientVehicleNetMass, ClientVehicleAxleCount, ClientVehicleAxleCombCount, ClientVehicleParcelNo, ClientVehicleGrossMass, ClientVehicleServiceStart, ClientVehicleServiceEnd, IsActive)
                           VALUES (@VehicleType, @ClientCode, @Unit, @Locateur, @SousTraitant, @SerialNo, @Year, @Make, @Model, @EquipType, @Plaque, @State, @MasseNette, @NbAxle, @NbAxleComb, @NoParc, @GrMasse, @DebutServ, @FinServ, @IsActive)";
                    MySqlCommand cmd = new MySqlCommand(query, conn);
                    // This literal is what the vehicle list's double-click compares against to
                    // open the tractor edit form.
                    cmd.Parameters.AddWithValue("@VehicleType", "Tractor");
                    cmd.Parameters.AddWithValue("@ClientCode", clientCode);
                    cmd.Parameters.AddWithValue("@Unit", unit);
                    cmd.Parameters.AddWithValue("@Locateur", locateur);
                    cmd.Parameters.AddWithValue("@SousTraitant", sousTraitant);
                    cmd.Parameters.AddWithValue("@SerialNo", serialNo);
                    cmd.Parameters.AddWithValue("@Year", year);
                    cmd.Parameters.AddWithValue("@Make", make);
                    cmd.Parameters.AddWithValue("@Model", model);
                    cmd.Parameters.AddWithValue("@EquipType", equipType);
                    cmd.Parameters.AddWithValue("@Plaque", plaque);
                    // The combo holds plain strings and has no SelectedValuePath, so SelectedValue
                    // is the selected state name itself.
                    cmd.Parameters.AddWithValue("@State", stateCbx.SelectedValue);
                    cmd.Parameters.AddWithValue("@MasseNette", masseNette);
                    cmd.Parameters.AddWithValue("@NbAxle", nbAxle);
                    cmd.Parameters.AddWithValue("@NbAxleComb", nbAxleComb);
                    cmd.Parameters.AddWithValue("@NoParc", noParc);
                    cmd.Parameters.AddWithValue("@GrMasse", grMasse);
                    cmd.Parameters.AddWithValue("@DebutServ", debutServ);
                    cmd.Parameters.AddWithValue("@FinServ", finServ);
                    cmd.Parameters.AddWithValue("@IsActive", true); // ou false si vous souhaitez que le véhicule soit inactif par défaut
                    cmd.ExecuteNonQuery();
                    // True is returned only after ExecuteNonQuery has completed without throwing.
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'insertion du véhicule : " + ex.Message, "Erreur d'insertion", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Fills stateCbx with state names: Canada first, then USA, then any other country, in
        /// alphabetical order within each group. On error the message is shown, and the combo may
        /// be left empty or partly filled.
        /// </summary>
        private void LoadPermitsStateCbx()
        {

            using (var connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // For example, rows Ontario/Canada, Alabama/USA and Quebec/Canada come out as
                    // Ontario, Quebec, Alabama.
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
                    connection.Open();

                    MySqlCommand command = new MySqlCommand(query, connection);
                    MySqlDataReader reader = command.ExecuteReader();

                    // Ajout des résultats dans la ComboBox
                    stateCbx.Items.Clear();
                    // Items was cleared just above, so calling this method again does not
                    // duplicate entries.
                    while (reader.Read())
                    {
                        // Only the stateName text is kept, so that name is what the insert later
                        // saves.
                        stateCbx.Items.Add(reader["stateName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données des états/provinces : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Empties every text box; the state combo box keeps its selection.
        /// </summary>
        private void ClearInputFields()
        {
            // Clear the input fields
            unitTxtBx.Text = "";
            locateurTxtBx.Text = "";
            sousTraitantTxtBx.Text = "";
            serialNoTxtBx.Text = "";
            yearTxtBx.Text = "";
            makeTxtBx.Text = "";
            modelTxtBx.Text = "";
            equipTypeTxtBx.Text = "";
            plaqueTxtBx.Text = "";
            masseNetteTxtBx.Text = "";
            nbAxleTxtBx.Text = "";
            nbAxleCombTxtBx.Text = "";
            noParcTxtBx.Text = "";
            grMasseTxtBx.Text = "";
            debutServTxtBx.Text = "";
            finServTxtBx.Text = "";
        }

        /// <summary>
        /// Discards whatever was typed and returns to this client's vehicle list.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsVehicles clientsVehiclesWindow = new Frm_ClientsVehicles(clientCode);
            // Closed before the list opens as a dialog, as the trailer form does, so no hidden
            // window is left behind.
            this.Close();
            clientsVehiclesWindow.ShowDialog();
        }
    }
}
