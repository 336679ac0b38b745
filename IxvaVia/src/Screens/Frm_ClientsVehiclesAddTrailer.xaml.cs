/*
 * A WPF window that adds a trailer to one client's vehicle list in a MySQL database. The
 * constructor builds the configuration first, because every database call reads its "LocalDb"
 * connection string. It then shows the client's name and fills the state/province combo box. The
 * Add button checks the required fields, trims the inputs and inserts one row. On success it opens
 * the client's vehicle list and closes this window. The Return button goes to the same list
 * without saving. Each database method opens and closes its own connection.
 */
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Windows;

namespace IxvaVia.Screens
{
    public partial class Frm_ClientsVehiclesAddTrailer : Window
    {
        /// <summary>
        /// Assigned only in the constructor, from appsettings.json or from the shared
        /// configuration. GetClientName, InsertVehicleForClient and LoadPermitsStateCbx all read
        /// the connection string from it.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Given by the caller. It keys the client name lookup, is stored in the inserted row, and
        /// is passed on to the vehicle list window.
        /// </summary>
        string clientCode;

        public Frm_ClientsVehiclesAddTrailer(string clientCode)
        {
            InitializeComponent();
            this.clientCode = clientCode;

            // With optional: true a missing file does not throw; the build just has no connection
            // strings. Build can still throw, for example on a malformed file, which the catch
            // below handles.
            var builder = new ConfigurationBuilder()
                .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            try
            {
                _configuration = builder.Build();
                // Writes only the key names to the console; each value is printed as asterisks.
                foreach (var section in _configuration.GetSection("ConnectionStrings").GetChildren())
                {
                    Console.WriteLine($"{section.Key}: ***");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.Message,
                                "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Runs after _configuration has been set on both the success and the failure path,
            // because both of these calls need it.
            string clientName = GetClientName(clientCode);
            clientNameLbl.Content = clientName;
            LoadPermitsStateCbx();
        }

        /// <summary>
        /// ExecuteScalar returns null when no client matches, which shows a message and leaves the
        /// name empty. A NULL clientName column comes back as DBNull, whose ToString is an empty
        /// string. Any exception also ends in an empty string, so the label can be blank without
        /// stopping the window from opening.
        /// </summary>
        private string GetClientName(string clientCode)
        {
            string clientName = string.Empty;
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT clientName FROM clients WHERE clientCode = @clientCode", connection);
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
                    connection.Close();
                }
            }
            return clientName;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only these five fields are required, and text made only of whitespace counts as
                // empty. Every other text field may be blank and is saved as an empty string after
                // Trim.
                if (string.IsNullOrWhiteSpace(unitTxtBx.Text) || string.IsNullOrWhiteSpace(serialNoTxtBx.Text) ||
                    string.IsNullOrWhiteSpace(yearTxtBx.Text) || string.IsNullOrWhiteSpace(makeTxtBx.Text) ||
                    string.IsNullOrWhiteSpace(modelTxtBx.Text))
                {
                    MessageBox.Show("Veuillez remplir tous les champs obligatoires.", "Champs requis", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Récupération et trim des valeurs saisies
                string unit = unitTxtBx.Text.Trim();
                string locateur = locateurTxtBx.Text.Trim();
                string sousTraitant = sousTraitantTxtBx.Text.Trim();
                string serialNo = serialNoTxtBx.Text.Trim();
                string year = yearTxtBx.Text.Trim();
                string make = makeTxtBx.Text.Trim();
                string model = modelTxtBx.Text.Trim();
                string equipType = equipTypeTxtBx.Text.Trim();
                string plaque = plaqueTxtBx.Text.Trim();
                string state = stateCbx.SelectedItem?.ToString(); 
                string masseNette = masseNetteTxtBx.Text.Trim();
                string nbAxle = nbAxleTxtBx.Text.Trim();
                string nbAxleComb = nbAxleCombTxtBx.Text.Trim();

                // Year, net mass and axle counts are passed as text; nothing here parses or checks
                // them as numbers.
                if (!InsertVehicleForClient(unit, locateur, sousTraitant, serialNo, year, make, model,
                    equipType, plaque, masseNette, nbAxle, nbAxleComb))
                {
                    return;
                }

                // Success is reported once InsertVehicleForClient has saved the row; on failure it
                // has shown the error and the form keeps its input. The vehicle list is then
                // opened as a non-modal window.
                MessageBox.Show("Véhicule ajouté avec succès!", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                ClearInputFields();
                // Reopens the vehicle list for the same client code that this window was given.
                Frm_ClientsVehicles frm = new Frm_ClientsVehicles(clientCode);
                frm.Show();
                this.Close();
                ClearInputFields();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'ajout du véhicule : " + ex.Message, "Erreur d'ajout", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The vehicle type is always "Trailer", IsActive is always true and the client code comes
        /// from the field. Returns true as soon as ExecuteNonQuery completes without an exception;
        /// the number of affected rows is not checked. The finally block closes the connection
        /// before the true or false result reaches btnAdd_Click.
        /// </summary>
        private bool InsertVehicleForClient(string unit, string locateur, string sousTraitant, string serialNo, string year,
            string make, string model, string equipType, string plaque, string masseNette, string nbAxle, string nbAxleComb)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    string addVehicleQuery = @"INSERT INTO clients_vehicles (ClientVehicleType, ClientCode, ClientVehicleUnit, ClientVehicleLeaser, ClientVehicleSubcontractor, ClientVehicleSerialNo, ClientVehicleYear, ClientVehicleMake, ClientVehicleModel, ClientVehicleEquipType, ClientVehiclePlate, ClientVehicleState, ClientVehicleNetMass, ClientVehicleAxleCount, ClientVehicleAxleCombCount, IsActive)
                           VALUES (@VehicleType, @ClientCode, @Unit, @Locateur, @SousTraitant, @SerialNo, @Year, @Make, @Model, @EquipType, @Plaque, @State, @MasseNette, @NbAxle, @NbAxleComb, @IsActive)";

                    MySqlCommand cmd = new MySqlCommand(addVehicleQuery, connection);
                    cmd.Parameters.AddWithValue("@VehicleType", "Trailer");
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
                    // The state comes straight from the combo box. Its items are plain strings
                    // with no value path, so SelectedValue is the selected stateName text.
                    cmd.Parameters.AddWithValue("@State", stateCbx.SelectedValue);
                    cmd.Parameters.AddWithValue("@MasseNette", masseNette);
                    cmd.Parameters.AddWithValue("@NbAxle", nbAxle);
                    cmd.Parameters.AddWithValue("@NbAxleComb", nbAxleComb);
                    cmd.Parameters.AddWithValue("@IsActive", true);

                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'insertion du véhicule : " + ex.Message, "Erreur d'insertion", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private void LoadPermitsStateCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // Sorts by country group first and then by name. Rows for Canada come first,
                    // then rows for USA, then all other countries, each group in alphabetical
                    // order by stateName. So any Canadian province is listed before any US state,
                    // whatever the names.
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
                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    MySqlDataReader reader = cmd.ExecuteReader();
                    // Clearing first means a repeated call does not add the same entries twice.
                    // Only stateName is kept from each row, so the saved state is that name text.
                    stateCbx.Items.Clear();
                    while (reader.Read())
                    {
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
        /// Empties the twelve text boxes only; the state combo box keeps its selection.
        /// </summary>
        private void ClearInputFields()
        {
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
        }

        /// <summary>
        /// Goes back to the vehicle list without saving anything. This window is closed first, and
        /// the list is then shown modally.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsVehicles frm_ClientsVehicles = new Frm_ClientsVehicles(clientCode);
            this.Close();
            frm_ClientsVehicles.ShowDialog();
        }
    }
}
