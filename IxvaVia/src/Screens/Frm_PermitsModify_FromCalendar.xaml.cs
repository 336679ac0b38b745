/*
 * Shows one permit contract, picked by the client code and contract number given to the
 * constructor, and lets the user edit it, save it as a new contract, or attach documents. At
 * construction the window fills the document grid, then the transport type list, then the permit
 * fields, all from MySQL. Each operation opens its own connection from the "LocalDb" connection
 * string and reports errors in message boxes instead of throwing. A file dropped on the grid is
 * copied into a per-client folder under a generated name, recorded in permits_contract_documents,
 * and shown after the grid reloads; double-clicking a row opens that file. Edit updates the stored
 * contract and goes back to the calendar, while Add inserts a new row and closes the window.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;
using System.Windows.Controls;
using IxvaVia.General;
using Syncfusion.Windows.Controls.Input;
using static IxvaVia.General.GetUsersInformations;
using MessageBox = System.Windows.MessageBox;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Button = System.Windows.Controls.Button;

namespace IxvaVia.Screens
{
    public partial class Frm_PermitsModify_FromCalendar : Window
    {
        /// <summary>
        /// Settings are read from appsettings.json in the process's current directory, once per
        /// window. The file is optional. Every query below asks this configuration for its
        /// "LocalDb" connection string.
        /// </summary>
        IConfiguration _configuration = new ConfigurationBuilder()
                             .SetBasePath(Directory.GetCurrentDirectory())
                             .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                             .Build();


        /// <summary>
        /// The contract number this window was opened for. The reload after a drop and the document
        /// insert use it, whatever the permit number box later shows.
        /// </summary>
        private readonly string contractNumber;
        /// <summary>
        /// The client code this window was opened for. An edit uses this value, not the client code
        /// text box, to find the row to update and to check that a client is given.
        /// </summary>
        private readonly string contractClient;

        
        /// <summary>
        /// The order of the loaders matters. The type list is filled before LoadPermitsInfo sets
        /// contractPermitTypeCbx.SelectedItem, because a WPF selector ignores a selected value that
        /// is not among its items. In the reverse order the type would stay unselected. An
        /// exception escaping any loader shows its message and leaves the window open with whatever
        /// was filled so far.
        /// </summary>
        public Frm_PermitsModify_FromCalendar(string contractNumber, string contractClient)
        {
            InitializeComponent();

            try
            {
                this.contractNumber = contractNumber;
                this.contractClient = contractClient;

                // The documents are loaded with the constructor arguments, not the text boxes,
                // because the boxes are still empty at this point.
                LoadDocuments(contractNumber, contractClient);

                LoadClientInfo(contractClient);

                // The handler is attached in code. Every double-click on the grid reaches
                // SfDataGrid_MouseDoubleClick, which then acts on the current selection.
                sfDataGrid.MouseDoubleClick += SfDataGrid_MouseDoubleClick;

                LoadPermitsTypeCbx();
                LoadPermitsInfo(contractClient, contractNumber);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Fills the contract fields from the permits_contract rows that match both keys. With no
        /// match, the state and client name lists stay empty, so Add and Edit later refuse to save.
        /// </summary>
        private void LoadPermitsInfo(string contractClientCode, string contractNumber)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {

                try
                {
                    string query = "SELECT * FROM permits_contract WHERE contractClient = @contractClient AND contractNumber = @contractNumber";
                    connection.Open();

                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.Parameters.AddWithValue("@contractClient", contractClientCode);
                    cmd.Parameters.AddWithValue("@contractNumber", contractNumber);

                    MySqlDataReader reader = cmd.ExecuteReader();


                    // On each row the text boxes are overwritten, so they keep the last row's
                    // values, while the name and state combo boxes gain one entry per row and so
                    // hold only stored values. The type is selected in the full list.
                    while (reader.Read())
                    {

                        codeClientTxtBx.Text = reader["contractClient"].ToString();
                        permitNumberTxtBx.Text = reader["contractNumber"].ToString();
                        // If permitsTimeDaysTxtBx_TextChanged runs on this assignment, it sees the
                        // previous start date (none on the first row). The stored end date
                        // assigned a few lines below then replaces whatever it computed.
                        permitsTimeDaysTxtBx.Text = reader["contractTime"].ToString();
                        contractPermitTypeCbx.SelectedItem = reader["contractType"].ToString();
                        // These casts throw on a NULL or differently typed column. The catch below
                        // reports it, and the controls keep what the earlier lines of this row
                        // already wrote.
                        contractRenewChkBx.IsChecked = (bool)reader["contractRenew"];
                        dtpStartDate.Value = (DateTime)reader["contractDateFrom"];
                        dtpEndDate.Value = (DateTime)reader["contractDateTo"];
                        clientNameCbx.Items.Add(reader["contractClientName"].ToString());
                        contractStateCbx.Items.Add(reader["contractState"].ToString());
                    }

                    if (contractStateCbx.Items.Count > 0)
                    {
                        // Index 0 is the first row's value, while the text boxes hold the last
                        // row's values.
                        contractStateCbx.SelectedIndex = 0;
                    }

                    if (clientNameCbx.Items.Count > 0)
                    {
                        clientNameCbx.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors du chargement des informations des permis : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                finally
                {
                    connection.Close();
                }

            }
        }

        /// <summary>
        /// Opens the path stored in the selected row's contractDocLoc column with the program the
        /// shell associates with its extension. UseShellExecute is what makes a document path start
        /// its associated program rather than be run as an executable.
        /// </summary>
        private void SfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sfDataGrid.SelectedItem != null)
            {
                // Rows are DataRowView because LoadDocuments binds a DataTable's DefaultView. Any
                // other item makes the cast give null, and nothing happens.
                var selectedRow = sfDataGrid.SelectedItem as DataRowView;

                if (selectedRow != null)
                {
                    string documentPath = selectedRow["contractDocLoc"].ToString();

                    try
                    {
                        // Ouvrir le document dans l'application associée
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(documentPath)
                        {
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        // A missing file, or an extension with no associated program, ends up
                        // here.
                        MessageBox.Show("Erreur lors de l'ouverture du document : " + ex.Message, "Erreur d'ouverture", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Refills the client name list with the contractClientName of each permits_contract row
        /// for this client and contract. The old entries are cleared first and the first new entry
        /// is selected.
        /// </summary>
        private void LoadClientNameCbx(string contractClient, string contractNumber)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT contractClientName FROM permits_contract WHERE contractClient = @contractClient" +
                                    " AND contractNumber = @ContractNumber";
                    connection.Open();

                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.Parameters.AddWithValue("@contractClient", contractClient);
                    cmd.Parameters.AddWithValue("@contractNumber", contractNumber);

                    MySqlDataReader reader = cmd.ExecuteReader();

                    clientNameCbx.Items.Clear();

                    while (reader.Read())
                    {
                        clientNameCbx.Items.Add(reader["contractClientName"].ToString());
                    }

                    if (clientNameCbx.Items.Count > 0)
                    {
                        clientNameCbx.SelectedIndex = 0;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données des clients : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Lists every transport type name from clients_typetransport in ascending order, so
        /// LoadPermitsInfo can select the stored type among them. If the query fails, the list
        /// stays empty, no type can be selected, and Add and Edit refuse to save.
        /// </summary>
        private void LoadPermitsTypeCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM clients_typetransport ORDER BY typeTransportName ASC";
                    connection.Open();

                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    MySqlDataReader reader = cmd.ExecuteReader();

                    contractPermitTypeCbx.Items.Clear();

                    while (reader.Read())
                    {
                        contractPermitTypeCbx.Items.Add(reader["typeTransportName"].ToString());
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données des types de transports : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The calendar is created before this window closes and is then shown modelessly, so this
        /// handler returns at once, unlike ReturnToCalendar.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsCalendar frmClientsCalendar = new Frm_ClientsCalendar();
            this.Close();

            frmClientsCalendar.Show();
        }

        /// <summary>
        /// Looks up the client code for the chosen name in clients and writes it into
        /// codeClientTxtBx. Only the first matching row is used, and a name with no client row
        /// leaves the box unchanged.
        /// </summary>
        private void clientNameCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            string selectedClientName = clientNameCbx.SelectedItem?.ToString();

            // A null or empty selection, as happens while the list is being cleared, returns
            // before any query is run.
            if (string.IsNullOrEmpty(selectedClientName)) return;

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    string query = "SELECT clientCode FROM clients WHERE clientName = @clientName";
                    connection.Open();

                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.Parameters.AddWithValue("@clientName", selectedClientName);

                    MySqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        codeClientTxtBx.Text = reader["clientCode"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nom du client : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            ReturnToCalendar();
        }

        /// <summary>
        /// The way back after Cancel or a successful update; Frm_PermitsModify goes back elsewhere.
        /// </summary>
        protected virtual void ReturnToCalendar()
        {
            Frm_ClientsCalendar frmClientsCalendar = new Frm_ClientsCalendar();
            this.Close();

            // ShowDialog blocks here until the calendar closes. This window is closed first, so
            // repeated returns leave no hidden windows behind.
            frmClientsCalendar.ShowDialog();
        }

        /// <summary>
        /// The end date becomes the start date plus the typed days. For example, "30" gives 30 days
        /// after the start, "-5" gives five days before it, and "" or "abc" clears the end date.
        /// Without a start date nothing changes, and changing only the start date does not run this
        /// code.
        /// </summary>
        private void permitsTimeDaysTxtBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Vérifier si contractDateFrom a une valeur
            if (dtpStartDate.Value.HasValue)
            {
                // The start date picker has a value here, so .Value cannot throw.
                DateTime contractDateFrom = dtpStartDate.Value.Value;

                // Essayer de convertir contractTime en entier. A count that would go past year 9999
                // or before year 1 clears the end date, like a non-number.
                if (int.TryParse(permitsTimeDaysTxtBx.Text, out int days)
                    && days <= (DateTime.MaxValue - contractDateFrom).TotalDays
                    && -days <= (contractDateFrom - DateTime.MinValue).TotalDays)
                {
                    // Ajouter le nombre de jours à contractDateFrom
                    DateTime contractDateTo = contractDateFrom.AddDays(days);

                    // Afficher la nouvelle date dans dtpEndDate
                    dtpEndDate.Value = contractDateTo;
                }
                else
                {
                    // Réinitialiser dtpEndDate si contractTime n'est pas un nombre valide
                    dtpEndDate.Value = null;
                }
            }
        }

        /// <summary>
        /// Accepts the drag only when it carries files (FileDrop). Any other data gets the no-drop
        /// effect.
        /// </summary>
        private void SfDataGrid_DragEnter(object sender, DragEventArgs e)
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
        /// WPF raises DragOver repeatedly while the pointer moves and uses the effect set there, so
        /// the DragEnter check is repeated here.
        /// </summary>
        private void SfDataGrid_DragOver(object sender, DragEventArgs e)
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
        /// Returns false when nothing was recorded; the reason has then been shown.
        /// </summary>
        private bool AddDocumentToDatabase(string docName, string docLoc, DateTime docDate, string createdBy)
        {
            // Records one document row for the current permit and refreshes the grid. The caller
            // has already copied the file to docLoc. The stored name is rebuilt by FormatDBDocName
            // from the same client code, permit number and extension as the file name. It
            // therefore matches the copied file as long as no other row with that prefix has been
            // added in between.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();

                    // The field check runs here again, after the connection has opened, so any
                    // caller gets the message and false when a key field is empty.
                    if (string.IsNullOrEmpty(permitNumberTxtBx.Text) || string.IsNullOrEmpty(codeClientTxtBx.Text))
                    {
                        MessageBox.Show("Veuillez remplir les champs Permit Number et Client Code.");
                        return false;
                    }
                    else
                    {
                        string permitNumber = permitNumberTxtBx.Text;
                        string fileExtension = Path.GetExtension(docLoc);
                        string clientCode = codeClientTxtBx.Text;

                        // Debug: Vérifiez les valeurs transmises
                        Console.WriteLine("Permit Number: " + permitNumber);
                        Console.WriteLine("File Extension: " + fileExtension);
                        Console.WriteLine("Client Code: " + clientCode);

                        // Générer le nouveau nom de fichier formaté
                        string formattedDBDocName = FormatDBDocName(docName, createdBy, docDate, permitNumber, fileExtension, clientCode);

                        // Récupérer les informations du client
                        string clientName = clientNameCbx.SelectedItem?.ToString();

                        MySqlCommand cmd = new MySqlCommand(@"INSERT INTO permits_contract_documents 
                    (contractDocName, contractDBDocName, contractDocLoc, contractDocDate, CreatedBy, contractClientName, contractClientCode, contractNumber) 
                   VALUES 
                    (@DocName, @DBDocName, @DocLoc, @DocDate, @CreatedBy, @ClientName, @ClientCode, @contractNumber)", connection);

                        cmd.Parameters.AddWithValue("@DocName", docName);
                        cmd.Parameters.AddWithValue("@DBDocName", formattedDBDocName);
                        cmd.Parameters.AddWithValue("@DocLoc", docLoc);
                        cmd.Parameters.AddWithValue("@DocDate", docDate);
                        cmd.Parameters.AddWithValue("@CreatedBy", createdBy);
                        cmd.Parameters.AddWithValue("@ClientName", clientName);
                        cmd.Parameters.AddWithValue("@ClientCode", clientCode);
                        // This column takes the window's contract number, while the generated name
                        // used the permit number box. The two agree unless that box was edited.
                        cmd.Parameters.AddWithValue("@contractNumber", contractNumber);

                        cmd.ExecuteNonQuery();

                        // The grid is reloaded here with the text box values. The drop handler
                        // reloads it again afterwards with the window's fields.
                        LoadDocuments(permitNumber, clientCode);
                        return true;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'ajout du document à la base de données : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Handles files dropped on the grid, but only the first one is taken. The steps run in
        /// order: confirmation, key field check, name prompt, folder creation and copy, then the
        /// database row. Refusing at the confirmation, the field check or the prompt stops the drop
        /// before anything is written.
        /// </summary>
        private async void SfDataGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (files.Length > 0)
                {
                    string filePath = files[0];
                    // The extension of the stored file comes from the dropped file, not from the
                    // name the user types.
                    string fileExtension = Path.GetExtension(filePath);

                    MessageBoxResult result = MessageBox.Show("Voulez-vous vraiment insérer ce fichier?", "Confirmation", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        if (string.IsNullOrEmpty(permitNumberTxtBx.Text) || string.IsNullOrEmpty(codeClientTxtBx.Text))
                        {
                            MessageBox.Show("Veuillez remplir les champs Permit Number et Client Code.");
                            return;
                        }

                        // The current user name, read from the shared user information when the
                        // file is dropped. It is stored as CreatedBy.
                        string createdBy = GetUsersInformationsValue.username;
                        string title = "Nom du fichier";
                        string defaultName = Path.GetFileName(filePath);
                        // -1 for both positions lets the InputBox centre itself on the screen.
                        int xPos = -1;
                        int yPos = -1;

                        // Afficher l'InputBox et obtenir le nom du fichier saisi
                        string docName = Microsoft.VisualBasic.Interaction.InputBox("Entrez le nom souhaité pour le fichier:", title, defaultName, xPos, yPos);
                        // InputBox gives an empty string when it is cancelled: nothing is filed.
                        if (string.IsNullOrEmpty(docName))
                        {
                            return;
                        }

                        // The typed name goes only into the contractDocName column. The file name
                        // on disk is built from the client code, permit number, date, a running
                        // count and the extension.
                        string permitNumber = permitNumberTxtBx.Text;
                        string clientCode = codeClientTxtBx.Text;

                        // Chemin du dossier cible
                        string targetDirectory = Path.Combine(@"F:\CylaLio\Permis", clientCode);

                        try
                        {
                            // Créer le dossier si nécessaire
                            Directory.CreateDirectory(targetDirectory);

                            // Générer le nom de fichier formaté
                            string formattedFileName = FormatDBDocName(docName, createdBy, DateTime.Now, permitNumber, fileExtension, clientCode);

                            // Copier le fichier dans le dossier cible avec le nouveau nom
                            CopyFileWithFormattedName(filePath, targetDirectory, formattedFileName);

                            // Construire le chemin complet du fichier cible
                            string destinationPath = Path.Combine(targetDirectory, formattedFileName);

                            // Ajouter le document à la base de données. Without its row, the copy
                            // is removed again and no success is shown.
                            if (!AddDocumentToDatabase(docName, destinationPath, DateTime.Now, createdBy))
                            {
                                File.Delete(destinationPath);
                                return;
                            }

                            // Afficher un message de succès
                            MessageBox.Show("Fichier déplacé et enregistré dans la base de données avec succès!");

                            // Recharger les documents pour mettre à jour le flux
                            LoadDocuments(this.contractNumber, this.contractClient);
                        }
                        catch (Exception ex)
                        {
                            // Errors from creating the folder, copying the file or deleting it
                            // again land here. Database errors inside AddDocumentToDatabase are
                            // reported there instead.
                            MessageBox.Show("Erreur lors du déplacement du fichier: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to a fresh DataTable holding every document row for the given contract
        /// number and client code. Each call replaces the previous view; when loading fails, the
        /// grid keeps the old one.
        /// </summary>
        private void LoadDocuments(string contractNumber, string contractClient)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT * FROM permits_contract_documents WHERE contractClientCode = @contractClientCode AND contractNumber = @contractNumber", connection);

                    adapter.SelectCommand.Parameters.AddWithValue("@contractClientCode", contractClient);
                    adapter.SelectCommand.Parameters.AddWithValue("@contractNumber", contractNumber);

                    DataTable dataTable = new DataTable();
                    adapter.Fill(dataTable);
                    sfDataGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors du chargement des documents : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Builds "clientCode-permitNumber-yyyyMMdd-N" plus the extension, where N is one more than
        /// the number of stored names with that prefix. docName and createdBy are not part of the
        /// result. A prefix with no rows gives N = 1, and so does a failed count, which returns 0.
        /// </summary>
        private string FormatDBDocName(string docName, string createdBy, DateTime docDate, string permitNumber, string fileExtension, string clientCode)
        {
            // Obtenir la date du document formatée
            string formattedDate = docDate.ToString("yyyyMMdd");

            // Both callers pass this box's own text as clientCode, so the value shown does not
            // change.
            codeClientTxtBx.Text = clientCode;

            // Calculer le nombre de documents associés aux mêmes clientCode, permitNumber et date
            string baseName = clientCode + "-" + permitNumber + "-" + formattedDate + "-";
            int documentCount = GetDocumentIncrement(baseName);

            // Formater le nom du fichier avec l'incrément
            string formattedFileName = $"{baseName}{++documentCount}{fileExtension}";

            return formattedFileName;
        }

        /// <summary>
        /// Copies the source to targetDirectory/formattedFileName, creating the folder when it is
        /// missing and replacing any file of that name. Copy errors propagate to the caller.
        /// </summary>
        private void CopyFileWithFormattedName(string sourceFilePath, string targetDirectory, string formattedFileName)
        {
            // Construire le chemin complet du nouveau fichier
            string destinationFilePath = Path.Combine(targetDirectory, formattedFileName);

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Copier le fichier
            File.Copy(sourceFilePath, destinationFilePath, true);
        }

        /// <summary>
        /// Counts permits_contract_documents rows whose contractDBDocName starts with baseName,
        /// across all contracts. The "-" after each part keeps permit "P7" from matching "P70". On
        /// a database error the message is shown and 0 is returned.
        /// </summary>
        private int GetDocumentIncrement(string baseName)
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            int documentCount = 0;

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    // Obtenir le nombre de documents existants pour les mêmes critères
                    MySqlCommand cmd = new MySqlCommand(@"
                SELECT COUNT(*) 
                FROM permits_contract_documents 
                WHERE contractDBDocName LIKE @BaseName", connection);

                    // The trailing "%" turns the parameter into a prefix pattern for LIKE.
                    cmd.Parameters.AddWithValue("@BaseName", baseName + "%");

                    // COUNT(*) comes back as a 64-bit number, and Convert.ToInt32 narrows it to
                    // int.
                    documentCount = Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nombre de documents existants : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return documentCount;
        }

        /// <summary>
        /// Tells whether a stored document name already exists. It runs on the caller's connection,
        /// which must already be open and which it neither opens nor closes.
        /// </summary>
        private bool DocumentExistsInDatabase(string docName, MySqlConnection connection)
        {

            MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM permits_contract_documents WHERE contractDBDocName = @DocName", connection);
            cmd.Parameters.AddWithValue("@DocName", docName);

            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// Appends "_" and the date and time in the form yyyyMMdd_HHmmss, so "plan" becomes "plan_"
        /// followed by those digits.
        /// </summary>
        private string FormatDocumentNameForDatabase(string originalName, DateTime docDate)
        {
            var formattedName = $"{originalName}_{docDate:yyyyMMdd_HHmmss}";
            return formattedName;
        }
        /// <summary>
        /// Queries the clients table for the given code and reads the first row. A connection or
        /// query failure is reported in a message box, and the constructor continues.
        /// </summary>
        private void LoadClientInfo(string contractClient)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();

                    // Récupérer les informations du client
                    MySqlCommand cmd = new MySqlCommand("SELECT * FROM clients WHERE clientCode = @clientCode", connection);
                    cmd.Parameters.AddWithValue("@clientCode", contractClient);
                    MySqlDataReader reader = cmd.ExecuteReader();

                    reader.Read();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors du chargement des informations du client : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Inserts a new permits_contract row from the current control values, marked active. Every
        /// field must be filled. On success the window closes without opening the calendar.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string clientCode = codeClientTxtBx.Text;
            string clientName = clientNameCbx.SelectedItem?.ToString();
            string state = contractStateCbx.SelectedItem?.ToString();
            string type = contractPermitTypeCbx.SelectedItem?.ToString();
            string number = permitNumberTxtBx.Text;
            string time = permitsTimeDaysTxtBx.Text;
            // An empty date picker becomes default(DateTime), which the check below treats as a
            // missing date.
            DateTime startDate = dtpStartDate.Value ?? default(DateTime);
            DateTime endDate = dtpEndDate.Value ?? default(DateTime);
            bool renew = contractRenewChkBx.IsChecked ?? false;
            bool isActive = true;

            if (string.IsNullOrEmpty(clientCode) || string.IsNullOrEmpty(clientName) || string.IsNullOrEmpty(state) ||
                string.IsNullOrEmpty(type) || string.IsNullOrEmpty(number) || string.IsNullOrEmpty(time) ||
                startDate == default(DateTime) || endDate == default(DateTime))
            {
                MessageBox.Show("Veuillez remplir tous les champs du contrat.");
                return;
            }

            string connectionString = _configuration.GetConnectionString("LocalDb");
            string insertQuery = @"INSERT INTO permits_contract (contractClient, contractClientName, contractState, contractType, contractNumber, 
                  contractTime, contractDateFrom, contractDateTo, contractRenew, IsActive) 
                  VALUES (@Client, @ClientName, @State, @Type, @Number, @Time, @DateFrom, @DateTo, @Renew, @IsActive)";

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(insertQuery, connection);
                    cmd.Parameters.AddWithValue("@Client", clientCode);
                    cmd.Parameters.AddWithValue("@ClientName", clientName);
                    cmd.Parameters.AddWithValue("@State", state);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@Number", number);
                    // The day count is stored as the text the user typed, not as a parsed number.
                    cmd.Parameters.AddWithValue("@Time", time);
                    cmd.Parameters.AddWithValue("@DateFrom", startDate);
                    cmd.Parameters.AddWithValue("@DateTo", endDate);
                    cmd.Parameters.AddWithValue("@Renew", renew);
                    cmd.Parameters.AddWithValue("@IsActive", isActive);

                    int rowsAffected = cmd.ExecuteNonQuery();
                    // A count of zero rows leaves the window open so the user can try again.
                    if (rowsAffected > 0)
                    {
                        MessageBox.Show("Permis enregistré avec succès.");
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Échec de l'enregistrement du Permis.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'enregistrement du Permis : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Validates the same fields as Add. The client code comes from the window's field, so
        /// editing the client code box changes neither the check nor the row that is updated.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string clientCode = contractClient;
            string clientName = clientNameCbx.SelectedItem?.ToString(); 
            string state = contractStateCbx.SelectedItem?.ToString();
            string type = contractPermitTypeCbx.SelectedItem?.ToString();
            string number = permitNumberTxtBx.Text;
            string time = permitsTimeDaysTxtBx.Text;

            DateTime startDate = dtpStartDate.Value ?? default(DateTime);
            DateTime endDate = dtpEndDate.Value ?? default(DateTime);
            bool renew = contractRenewChkBx.IsChecked ?? false;
            bool isActive = true;


            if (string.IsNullOrEmpty(clientCode) || string.IsNullOrEmpty(clientName) || string.IsNullOrEmpty(state) ||
                string.IsNullOrEmpty(type) || string.IsNullOrEmpty(number) || string.IsNullOrEmpty(time) ||
                startDate == default(DateTime) || endDate == default(DateTime))
            {
                MessageBox.Show("Veuillez remplir tous les champs du contrat.");
                return;
            }

            // Update the contract in the database
            UpdateContractInDatabase(clientCode, clientName, state, type, number, time, startDate, endDate, renew, isActive);
        }

        /// <summary>
        /// Updates the permits_contract rows that match the window's client code and the permit
        /// number box's current text; the key is taken from these, not from the client and number
        /// arguments. If the number box was changed, no row matches, zero rows are affected and the
        /// failure message is shown. On success the user goes back through ReturnToCalendar.
        /// </summary>
        private void UpdateContractInDatabase(string client, string clientName, string state, string type, string number, string time, DateTime dateFrom, DateTime dateTo, bool renew, bool isActive)
        {

            string connectionString = _configuration.GetConnectionString("LocalDb");
            // Only the descriptive columns are set. The client code and contract number are left
            // as they are, since they form the WHERE key.
            string updateQuery = @"UPDATE permits_contract 
          SET contractClientName = @ClientName, 
              contractState = @State, 
              contractType = @Type, 
              contractTime = @Time, 
              contractDateFrom = @DateFrom, 
              contractDateTo = @DateTo, 
              contractRenew = @Renew, 
              IsActive = @IsActive
          WHERE contractClient = @Client AND contractNumber = @Number";

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(updateQuery, connection);
                    cmd.Parameters.AddWithValue("@Client", contractClient);
                    cmd.Parameters.AddWithValue("@ClientName", clientName);
                    cmd.Parameters.AddWithValue("@State", state);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@Number", permitNumberTxtBx.Text);
                    cmd.Parameters.AddWithValue("@Time", time);
                    cmd.Parameters.AddWithValue("@DateFrom", dateFrom);
                    cmd.Parameters.AddWithValue("@DateTo", dateTo);
                    cmd.Parameters.AddWithValue("@Renew", renew);
                    cmd.Parameters.AddWithValue("@IsActive", isActive);

                    int rowsAffected = cmd.ExecuteNonQuery();
                    // All rows sharing this key are updated, and any count above zero counts as
                    // success.
                    if (rowsAffected > 0)
                    {
                        MessageBox.Show("Permis mis à jour avec succès.");
                        ReturnToCalendar();
                    }
                    else
                    {
                        MessageBox.Show("Échec de la mise à jour du Permis.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la mise à jour du Permis : " + ex.Message, "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

    }
}
