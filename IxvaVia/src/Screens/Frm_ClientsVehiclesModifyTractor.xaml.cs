using IxvaVia.General;
using static IxvaVia.General.GetUsersInformations;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Interaction logic for Frm_ClientsVehiclesModifyTractor.xaml
    /// </summary>
    public partial class Frm_ClientsVehiclesModifyTractor : Window
    {
        private readonly IConfiguration _configuration;
        private string clientCode;
        private int id;
        private String fileName;

        public Frm_ClientsVehiclesModifyTractor(int id, string clientCode)
        {
            InitializeComponent();
            this.clientCode = clientCode;
            this.id = id;
            btnUpdate.Content = AppUtils.ButtonModifyContent;

            // Charger la configuration depuis appsettings.json
            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            Console.WriteLine(Directory.GetCurrentDirectory());

            try
            {

                // appsettings.json is looked up in the current working directory, not the
                // executable's folder. Because optional is true, a missing file does not throw
                // here. Every query in this window reads the LocalDb connection string from this
                // configuration.
                _configuration = builder.Build();

                // Afficher les clés des chaînes de connexion dans la console
                foreach (var child in _configuration.GetSection("ConnectionStrings").GetChildren())
                {
                    Console.WriteLine(child.Key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors du chargement du fichier appsettings.json : {ex.Message}", "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Order matters here. LoadDocuments filters on unitTxtBx.Text, which
            // PopulateFieldsFromDatabase fills, so the fields must be loaded first.
            PopulateFieldsFromDatabase(id);
            LoadDocuments();
            string clientName = GetClientName(clientCode);
            clientNameLbl.Content = clientName;
        }

        /// <summary>
        /// Returns an empty string when no client matches or the query fails, after showing a
        /// message. ExecuteScalar returns null only when no row is found.
        /// </summary>
        private string GetClientName(string clientCode)
        {
            string clientName = string.Empty;
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand command = new MySqlCommand("SELECT clientName FROM clients WHERE clientCode = @clientCode", connection);
                    command.Parameters.AddWithValue("@clientCode", clientCode);
                    object result = command.ExecuteScalar();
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

        /// <summary>
        /// An id of 0 is taken to mean no vehicle. After saving, the vehicle list opens modally,
        /// and this window closes only once that list is closed.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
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
                // For this non-editable combo, Text is the selected state's name, or empty when
                // nothing is selected.
                string state = stateCbx.Text;
                string masseNette = masseNetteTxtBx.Text;
                string nbAxle = nbAxleTxtBx.Text;
                string nbAxleComb = nbAxleCombTxtBx.Text;
                string noParc = noParcTxtBx.Text;
                string grMasse = grMasseTxtBx.Text;
                string debutServ = debutServTxtBx.Text;
                string finServ = finServTxtBx.Text;
                if (!UpdateVehicleForClient(id, unit, locateur, sousTraitant, serialNo, year, make, model, equipType, plaque, state, masseNette, nbAxle, nbAxleComb, noParc, grMasse, debutServ, finServ))
                {
                    return;
                }
                MessageBox.Show("L'unité a bien été modifié.");
                Frm_ClientsVehicles frm_ClientsVehicles = new Frm_ClientsVehicles(clientCode);
                frm_ClientsVehicles.ShowDialog();
                Close();
            }
            else
            {
                MessageBox.Show("Veuillez sélectionner un véhicule à mettre à jour.", "Erreur de sélection", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Always stores the type "Tractor" and sets IsActive to true. Every value is passed as
        /// text and left to MySQL to convert to the column types. Errors are shown here and not
        /// rethrown; false then tells the caller that nothing was saved.
        /// </summary>
        private bool UpdateVehicleForClient(int id, string unit, string locateur, string sousTraitant, string serialNo, string year, string make,
                                               string model, string equipType, string plaque, string state, string masseNette,
                                               string nbAxle, string nbAxleComb, string noParc, string grMasse,
                                               string debutServ, string finServ)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    string query = @"UPDATE clients_vehicles 
                          SET ClientVehicleType = @VehicleType, 
                              ClientVehicleUnit = @Unit, 
                              ClientVehicleLeaser = @Locateur, 
                              ClientVehicleSubcontractor = @SousTraitant, 
                              ClientVehicleSerialNo = @SerialNo, 
                              ClientVehicleYear = @Year, 
                              ClientVehicleMake = @Make, 
                              ClientVehicleModel = @Model, 
                              ClientVehicleEquipType = @EquipType, 
                              ClientVehiclePlate = @Plaque, 
                              ClientVehicleState = @State,
                              ClientVehicleNetMass = @MasseNette, 
                              ClientVehicleAxleCount = @NbAxle, 
                              ClientVehicleAxleCombCount = @NbAxleComb, 
                              ClientVehicleParcelNo = @NoParc, 
                              ClientVehicleGrossMass = @GrMasse, 
                              ClientVehicleServiceStart = @DebutServ, 
                              ClientVehicleServiceEnd = @FinServ, 
                              IsActive = @IsActive
                          WHERE id = @Id";

                    MySqlCommand command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@VehicleType", "Tractor");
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
                    command.Parameters.AddWithValue("@NoParc", noParc);
                    command.Parameters.AddWithValue("@GrMasse", grMasse);
                    command.Parameters.AddWithValue("@DebutServ", debutServ);
                    command.Parameters.AddWithValue("@FinServ", finServ);
                    command.Parameters.AddWithValue("@IsActive", true);
                    command.Parameters.AddWithValue("@Id", id);
                    command.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la mise à jour du véhicule : " + ex.Message, "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // Méthode pour peupler les champs à partir de la base de données
        public void PopulateFieldsFromDatabase(int vehicleId)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    string selectQuery = "SELECT * FROM clients_vehicles WHERE id = @id";
                    MySqlCommand command = new MySqlCommand(selectQuery, connection);
                    command.Parameters.AddWithValue("@id", vehicleId);
                    MySqlDataReader reader = command.ExecuteReader();

                    // If no row has this id, every field stays empty and the state list is never
                    // loaded.
                    if (reader.Read())
                    {
                        // DBNull.ToString() gives an empty string, so null columns show as blank
                        // fields.
                        string unit = reader["ClientVehicleUnit"].ToString();
                        string locateur = reader["ClientVehicleLeaser"].ToString();
                        string sousTraitant = reader["ClientVehicleSubcontractor"].ToString();
                        string serialNo = reader["ClientVehicleSerialNo"].ToString();
                        string year = reader["ClientVehicleYear"].ToString();
                        string make = reader["ClientVehicleMake"].ToString();
                        string model = reader["ClientVehicleModel"].ToString();
                        string equipType = reader["ClientVehicleEquipType"].ToString();
                        string plaque = reader["ClientVehiclePlate"].ToString();
                        string state = reader["ClientVehicleState"].ToString();
                        string masseNette = reader["ClientVehicleNetMass"].ToString();
                        string nbAxle = reader["ClientVehicleAxleCount"].ToString();
                        string nbAxleComb = reader["ClientVehicleAxleCombCount"].ToString();
                        string noParc = reader["ClientVehicleParcelNo"].ToString();
                        string grMasse = reader["ClientVehicleGrossMass"].ToString();
                        string debutServ = reader["ClientVehicleServiceStart"].ToString();
                        string finServ = reader["ClientVehicleServiceEnd"].ToString();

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
                        noParcTxtBx.Text = noParc;
                        grMasseTxtBx.Text = grMasse;
                        debutServTxtBx.Text = debutServ;
                        finServTxtBx.Text = finServ;
                        // The state list must be filled before SelectedItem is set, because the
                        // ComboBox only selects a value already among its items. A stored state
                        // that is not in permits_state leaves the box empty. LoadPermitsStateCbx
                        // opens its own connection because this one still has its reader open.
                        LoadPermitsStateCbx();
                        stateCbx.SelectedItem = state;
                    }
                    reader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du véhicule : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsVehicles frm_ClientsVehicles = new Frm_ClientsVehicles(clientCode);
            frm_ClientsVehicles.ShowDialog();
            Close();
        }

        // Méthode pour gérer le déplacement du fichier par DRAG AND DROP

        private void irpPermitDtGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// DragOver fires repeatedly during the drag, and its Effects value decides the cursor. It
        /// repeats the DragEnter test so that only file drops show the copy cursor.
        /// </summary>
        private void irpPermitDtGrid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void irpPermitDtGrid_Drop(object sender, DragEventArgs e)
        {
            // Nothing happens unless the drag carries files. Two confirmations follow: whether to
            // file it at all, then whether to rename it first.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    // Only the first dropped file is used; any others in the same drop are
                    // ignored.
                    var sourceFile = files[0];
                    string fileExtension = System.IO.Path.GetExtension(sourceFile);
                    // Confirmer si l'utilisateur veut déplacer le fichier
                    if (MessageBox.Show("Voulez-vous déplacer ce fichier?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        string createdBy = GetUsersInformationsValue.username;
                        // Afficher le nom actuel du fichier et poser la question
                        if (MessageBox.Show("Voici le nom actuel de votre fichier : " + System.IO.Path.GetFileName(sourceFile)
                                                                                                + ". Voulez-vous le modifier?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var input = Microsoft.VisualBasic.Interaction.InputBox("Entrez le nom souhaité pour le fichier:", "Nom du fichier", System.IO.Path.GetFileName(sourceFile));
                            // InputBox gives an empty string when it is cancelled: nothing is filed.
                            if (string.IsNullOrEmpty(input))
                            {
                                return;
                            }
                            // This path must match the temp folder in SaveTractorIRP, which moves
                            // whatever it finds there.
                            string tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CylaLio", "Permis_TEMP");

                            // Créer le répertoire temporaire s'il n'existe pas
                            if (!Directory.Exists(tempDirectory))
                            {
                                Directory.CreateDirectory(tempDirectory);
                            }

                            try
                            {
                                // The temp copy takes a formatted name here, and SaveTractorIRP
                                // formats it a second time when it moves the file to the shared
                                // drive.
                                string fileDBDocName = FormatDBDocName(input, createdBy, DateTime.Now, fileExtension, clientCode);
                                // fileName must be set before SaveTractorIRP, because
                                // AddDocumentToDatabase reads it for clientIRPDocName. The typed
                                // name only goes there; the extension still comes from the source
                                // file.
                                fileName = input;
                                // Copier le fichier dans le répertoire temporaire
                                var destinationFile = System.IO.Path.Combine(tempDirectory, fileDBDocName);
                                // Overwrite is true, so a leftover temp file with the same
                                // formatted name is replaced instead of raising an exception.
                                File.Copy(sourceFile, destinationFile, true);
                                SaveTractorIRP();
                                LoadDocuments();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Erreur lors du déplacement du fichier: " + ex.Message);
                            }
                        }
                        else
                        {
                            string input = System.IO.Path.GetFileName(sourceFile);
                            string tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CylaLio", "Permis_TEMP");

                            // Créer le répertoire temporaire s'il n'existe pas
                            if (!Directory.Exists(tempDirectory))
                            {
                                Directory.CreateDirectory(tempDirectory);
                            }

                            try
                            {
                                string fileDBDocName = FormatDBDocName(input, createdBy, DateTime.Now, fileExtension, clientCode);

                                // Copier le fichier dans le répertoire temporaire
                                var destinationFile = System.IO.Path.Combine(tempDirectory, fileDBDocName);
                                // Set before SaveTractorIRP for the same reason as in the rename
                                // branch: AddDocumentToDatabase reads it.
                                fileName = input;
                                File.Copy(sourceFile, destinationFile, true);
                                SaveTractorIRP();
                                LoadDocuments();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Erreur lors du déplacement du fichier: " + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest N among the clientIRPDoc names, where AddDocumentToDatabase writes
        /// the filed name, that begin with baseName, since the '%' is appended here. A vehicle's
        /// name is overwritten when it files again, so a count of rows could give a number still in
        /// use. With no such name, or on a database error (the message is shown), 0 is returned,
        /// so the next suffix becomes 1.
        /// </summary>
        private int GetDocumentIncrement(string baseName)
        {
            string connStr = _configuration.GetConnectionString("LocalDb");
            int increment = 0;

            using (var conn = new MySqlConnection(connStr))
            {
                try
                {
                    conn.Open();
                    var cmd = new MySqlCommand("SELECT COALESCE(MAX(CAST(SUBSTRING(clientIRPDoc, CHAR_LENGTH(@Prefix) + 1) AS UNSIGNED)), 0) FROM clients_vehicles WHERE clientIRPDoc LIKE @BaseName", conn);
                    cmd.Parameters.AddWithValue("@Prefix", baseName);
                    cmd.Parameters.AddWithValue("@BaseName", baseName + "%");
                    increment = Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nombre de documents existants : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return increment;
        }

        /// <summary>
        /// Builds the stored name as clientCode-yyyyMMdd-N followed by the extension. N is one more
        /// than the highest N of the IRP documents in clients_vehicles that already start with that
        /// prefix. For client code C01, a highest stored "C01-yyyyMMdd-2.pdf" and ".pdf", the
        /// result is "C01-yyyyMMdd-3.pdf", with the day's digits in place of yyyyMMdd.
        /// </summary>
        private string FormatDBDocName(string docName, string createdBy, DateTime docDate, string fileExtension, string clientCode)
        {
            string basePath = $"{clientCode}-{docDate.ToString("yyyyMMdd")}-";

            // Obtenir l'incrément
            int increment = GetDocumentIncrement(basePath);
            increment++; // Incrémente pour le nouveau document

            // Ajouter l'incrément et l'extension au nom
            basePath += $"{increment}{fileExtension}";
            return basePath; // Retourner le nom complet du fichier
        }

        /// <summary>
        /// Writes docName, the name the file now has on disk, into clientIRPDoc, and the field
        /// fileName into clientIRPDocName. The row is matched by this window's vehicle id, so an
        /// unsaved edit of the unit does not move the document to another row. Each call overwrites
        /// the previous document, so when several files are filed in one pass, the last one
        /// remains. The double-click handler rebuilds the path from clientIRPDoc, so that column
        /// must keep the on-disk name. Returns false when the update failed.
        /// </summary>
        private bool AddDocumentToDatabase(string docName, string docLoc, DateTime docDate, string createdBy)
        {
            using (var conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    conn.Open();

                    // Récupérer l'extension du fichier
                    string fileExtension = System.IO.Path.GetExtension(docLoc);
                    Console.WriteLine($"File Extension: {fileExtension}");
                    Console.WriteLine($"Client Code: {clientCode}");

                    // Formater le nom du document avec l'extension
                    string formattedDBDocName = FormatDBDocName(docName, createdBy, docDate, fileExtension, clientCode);

                    // Requête SQL avec les paramètres correspondant à chaque colonne
                    var cmd = new MySqlCommand(@"UPDATE clients_vehicles 
                                  SET clientIRPDoc = @formattedDBDocName, 
                                      clientIRPDocName = @clientChoosenName 
                                  WHERE id = @id AND ClientCode = @clientCode", conn);

                    cmd.Parameters.AddWithValue("@formattedDBDocName", docName);

                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@clientCode", clientCode);
                    cmd.Parameters.AddWithValue("@clientChoosenName", fileName);

                    // Exécuter la requête
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'ajout du document à la base de données : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Shows the clients_vehicles row for this client and the unit currently in unitTxtBx,
        /// including clientIRPDoc and clientIRPDocName. The grid generates its columns from the
        /// DataTable. This runs again after a drop to show the new document.
        /// </summary>
        private void LoadDocuments()
        {
            using (MySqlConnection conn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    conn.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT ClientVehicleUnit, ClientVehicleLeaser, ClientVehicleSubcontractor, ClientVehicleSerialNo, ClientVehicleYear, " +
                                                                    "ClientVehicleMake, ClientVehicleModel, ClientVehicleEquipType, ClientVehiclePlate, ClientVehicleNetMass, " +
                                                                    "ClientVehicleAxleCount, ClientVehicleAxleCombCount, ClientVehicleParcelNo, ClientVehicleGrossMass, " +
                                                                    "ClientVehicleServiceStart, ClientVehicleServiceEnd, clientIRPDoc, clientIRPDocName FROM clients_vehicles WHERE ClientCode = @ClientCode AND ClientVehicleUnit = @unitNumber", conn);
                    adapter.SelectCommand.Parameters.AddWithValue("@ClientCode", clientCode);
                    adapter.SelectCommand.Parameters.AddWithValue("@unitNumber", unitTxtBx.Text);
                    DataTable dataTable = new DataTable();
                    adapter.Fill(dataTable);
                    irpPermitDtGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors du chargement des documents : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Clears the items first so repeated calls do not duplicate entries. Rows with
        /// stateCountry Canada come first, then USA, then all others, each group sorted by
        /// stateName.
        /// </summary>
        private void LoadPermitsStateCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
               
       
                    string selectQuery = @"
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
                    MySqlCommand command = new MySqlCommand(selectQuery, connection);
                    MySqlDataReader reader = command.ExecuteReader();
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
        /// Moves each file in the temp folder into the client's folder on the shared drive and
        /// records it through AddDocumentToDatabase. An exception from deleting or moving stops the
        /// loop: files already moved stay moved, and the rest stay in the temp folder. A database
        /// error, shown by AddDocumentToDatabase, puts that file back in the temp folder and stops
        /// the loop. The success message also appears when the temp folder was empty.
        /// </summary>
        private void SaveTractorIRP()
        {
            try
            {
                // Obtenez l'utilisateur connecté actuellement
                string createdBy = GetUsersInformationsValue.username;

                // This base folder must match the one the double-click handler opens from. Files
                // go into a subfolder named by the client code.
                string baseDestinationDirectory = "F:\\CylaLio\\PermisIRP";
                string tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "CylaLio", "Permis_TEMP");
                // Combinez le répertoire de base avec le clientCode pour obtenir le chemin du répertoire du client
                string clientDirectory = System.IO.Path.Combine(baseDestinationDirectory, clientCode);

                if (!Directory.Exists(clientDirectory))
                {
                    Directory.CreateDirectory(clientDirectory);
                }

                // Every file found in the temp folder is moved, not only the one just dropped, so
                // anything left there by an earlier drop is filed with it. Each file is named
                // again through FormatDBDocName, so the name it had in the temp folder is not the
                // one kept on the drive.
                foreach (var file in Directory.GetFiles(tempDirectory))
                {
                    // Get the original file extension
                    string fileExtension = System.IO.Path.GetExtension(file);

                    // Get the name of the file without the extension
                    string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(file);

                    // Format the new DB document name using the file name without extension
                    string fileDBDocName = FormatDBDocName(fileNameWithoutExtension, createdBy, DateTime.Now, fileExtension, clientCode);

                    // Combinez le répertoire du client avec le nom du fichier pour obtenir le chemin complet
                    var destinationFile = System.IO.Path.Combine(clientDirectory, fileDBDocName);

                    // Supprimer le fichier de destination s'il existe déjà
                    if (File.Exists(destinationFile))
                    {
                        // File.Move on .NET Framework throws if the destination already exists. An
                        // existing file with the same name is therefore removed first, and the new
                        // one takes its place.
                        File.Delete(destinationFile);
                    }

                    // Déplacer le fichier vers le répertoire de destination
                    File.Move(file, destinationFile);

                    // Ajouter l'enregistrement dans la base de données avec l'extension du fichier.
                    // When that fails, the file goes back to the temp folder and no success is
                    // shown.
                    if (!AddDocumentToDatabase(fileDBDocName, destinationFile, DateTime.Now, createdBy))
                    {
                        File.Move(destinationFile, file);
                        return;
                    }
                }

                MessageBox.Show("Fichier(s) déplacé(s) et enregistré(s) dans la base de données avec succès!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du déplacement du fichier: " + ex.Message);
            }
        }

        private void irpPermitDtGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (irpPermitDtGrid.SelectedItem != null)
            {
                // ItemsSource is a DataView, so the selected item is a DataRowView.
                DataRowView selectedRow = irpPermitDtGrid.SelectedItem as DataRowView;

                if (selectedRow != null)
                {
                    // Récupérer le nom réel du document
                    string docName = selectedRow["clientIRPDoc"].ToString();

                    // Récupérer le chemin complet du document en incluant le code client
                    string basePath = @"F:\CylaLio\PermisIRP"; // Chemin de base fixe
                    // The path is the base folder, then the client code folder, then the stored
                    // name, which matches where SaveTractorIRP moved the file.
                    string fullDocPath = System.IO.Path.Combine(System.IO.Path.Combine(basePath, clientCode), docName);

                    try
                    {
                        // Ouvrir le document avec l'application par défaut
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullDocPath) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de l'ouverture du document : {ex.Message}", "Erreur d'ouverture", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}
