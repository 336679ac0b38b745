using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using IxvaVia.General.Clients;
using Syncfusion.Windows.Controls.Input;

namespace IxvaVia.Screens
{
    // Définition de la classe Frm_PermitsAdd, qui hérite de la fenêtre WPF
    public partial class Frm_PermitsAdd : Window
    {
        // Déclaration de l'objet IConfiguration pour gérer les paramètres de configuration de l'application
        private readonly IConfiguration _configuration;

        // Variable pour vérifier si la navigation se fait depuis les clients
        bool navFromClients = General.NavChecker.NavigationPermits.NavFromClients;

        // The files this window put in the shared temp folder. Save files only these, so what
        // other permits or other users left there stays out of this permit.
        private readonly HashSet<string> droppedFiles = new HashSet<string>();

        // Constructeur de la classe Frm_PermitsAdd
        public Frm_PermitsAdd()
        {
            // This must run first, since the combo boxes filled below are created here.
            InitializeComponent(); // Initialisation des composants de la fenêtre

            // Charger la configuration depuis le fichier appsettings.json
            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            // appsettings.json is looked up relative to the working directory, which is printed
            // here for that reason.
            Console.WriteLine(Directory.GetCurrentDirectory());

            try
            {
                // Because the file is optional, a missing file gives an empty configuration rather
                // than an error. GetConnectionString then returns null. If Build throws, the
                // catch takes the login's settings.
                _configuration = builder.Build();

                // Imprimer les sections de connexion pour le débogage
                var sections = _configuration.GetSection("ConnectionStrings").GetChildren();
                foreach (var section in sections)
                {
                    // Only the key is printed, so connection strings do not appear in the console
                    // output.
                    Console.WriteLine($"{section.Key}: ****");
                }
            }
            catch (Exception ex)
            {
                // Affichage d'un message d'erreur en cas de problème lors du chargement du fichier de configuration
                MessageBox.Show($"Erreur lors du chargement du fichier appsettings.json : {ex.Message}",
                                "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Charger les données dans les ComboBox (clients, états, types de permis)
            LoadClientNameCbx();
            // Each loader opens its own connection and replaces the combo box items.
            LoadPermitsStateCbx();
            LoadPermitsTypeCbx();

            // Ajouter un gestionnaire d'événement pour ouvrir le fichier en double-cliquant sur une ligne du tableau
            sfDataGrid.MouseDoubleClick += SfDataGrid_MouseDoubleClick;
        }

        // Méthode pour ouvrir le fichier lié à l'élément sélectionné dans le DataGrid
        private void SfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sfDataGrid.SelectedItem != null)
            {
                var selectedItem = sfDataGrid.SelectedItem as System.Data.DataRowView;
                // Opening works only when the grid rows are DataRowView items, that is, when it is
                // bound to a DataTable or DataView.
                if (selectedItem != null)
                {
                    // contractDocLoc holds the full path stored by AddDocumentToDatabase.
                    // UseShellExecute lets the system open the file with the application tied to
                    // its extension.
                    string filePath = selectedItem["contractDocLoc"].ToString();
                    try
                    {
                        // Lancer le fichier avec l'application associée
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de l'ouverture du document : {ex.Message}",
                                        "Erreur d'ouverture", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        // Méthode pour charger les états (provinces et États américains) dans le ComboBox
        private void LoadPermitsStateCbx()
        {
            // Canada entries sort first and USA entries second, and names are alphabetical within
            // each group.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // Requête SQL pour récupérer les états dans l'ordre souhaité (Canada, USA, puis le reste)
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

                    // Effacer les anciens éléments du ComboBox
                    contractStateCbx.Items.Clear();

                    // Ajouter les options "CANADA" et "USA"
                    contractStateCbx.Items.Add("CANADA");
                    // These two fixed entries always head the list, even when the table is empty.
                    // They are saved as contractState like any other entry.
                    contractStateCbx.Items.Add("USA");

                    // Ajouter le reste des états dans l'ordre déterminé
                    while (reader.Read())
                    {
                        contractStateCbx.Items.Add(reader["stateName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération des données des états/provinces : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // Méthode pour charger les noms de clients dans le ComboBox
        private void LoadClientNameCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // Names are the only item text shown. The code is looked up again by name when
                    // the selection changes.
                    string query = "SELECT clientName FROM clients ORDER BY clientName ASC";
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(query, connection);
                    MySqlDataReader reader = command.ExecuteReader();
                    clientNameCbx.Items.Clear();
                    while (reader.Read())
                    {
                        clientNameCbx.Items.Add(reader["clientName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération des données des clients : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // Méthode pour charger les types de permis dans le ComboBox
        private void LoadPermitsTypeCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM clients_typetransport ORDER BY typeTransportName ASC";
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(query, connection);
                    MySqlDataReader reader = command.ExecuteReader();
                    contractPermitTypeCbx.Items.Clear();
                    while (reader.Read())
                    {
                        contractPermitTypeCbx.Items.Add(reader["typeTransportName"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération des données des types de transports : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // Méthode pour annuler et revenir à la liste des permis
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnAfterSave(this, navFromClients);
        }

        /// <summary>
        /// Goes back to the client edit screen for the client held in ClientsSettings when the
        /// permit window was opened from it, otherwise closes the window and opens the permit list.
        /// Frm_PermitsModify goes back the same way.
        /// </summary>
        internal static void ReturnAfterSave(Window permitWindow, bool fromClients)
        {
            if (fromClients)
            {
                Frm_ClientsModify modifyclients = new Frm_ClientsModify(Clients.ClientsSettings.Id, Clients.ClientsSettings.clientCode);
                permitWindow.Close();
                modifyclients.ShowDialog();
            }
            else
            {
                Frm_PermitsLists permitsList = new Frm_PermitsLists();
                permitWindow.Close();
                permitsList.ShowDialog();
            }
        }

        // Méthode appelée lorsque la sélection du client dans la combobox change
        private void clientNameCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            string selectedClientName = clientNameCbx.SelectedItem?.ToString();
            // Clearing the items raises SelectionChanged with no item, and this return covers that
            // case.
            if (string.IsNullOrEmpty(selectedClientName)) return;
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    string query = "SELECT clientCode FROM clients WHERE clientName = @clientName";
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@clientName", selectedClientName);
                    MySqlDataReader reader = command.ExecuteReader();
                    // When no row matches, the code box keeps its previous value. Names are not
                    // unique keys, so a duplicate name takes the first row returned.
                    if (reader.Read())
                    {
                        // Setting the code fires codeClientTxtBx_TextChanged, which reloads the
                        // tractor and trailer lists for this client.
                        codeClientTxtBx.Text = reader["clientCode"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération du nom du client : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // Cette méthode permet de retourner dans la liste des permis sans vérifier si les textes ont été modifiés ou pas
        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Déclaration et initialisation d'une instance de Frm_PermitsLists
            Frm_PermitsLists PermitsLists = new Frm_PermitsLists();

            // Ferme la fenêtre actuelle, pour qu'aucune fenêtre cachée ne s'accumule
            this.Close();

            // Affiche la liste des permis
            PermitsLists.ShowDialog();
        }


        /// <summary>
        /// <para> Remarque : la méthode ci-dessous est temporaire pour mettre à jour la date de fin automatiquement</para>
        /// <para> Il ne peut pas prendre en compte les jours ouvrables et les jours fériés</para>
        /// </summary>

        private void permitsTimeDaysTxtBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing in the day count recomputes the end date. Changing the start date
            // afterwards leaves the end date as it was.
            if (dtpStartDate.Value != null)
            {
                DateTime startDateValue = dtpStartDate.Value.Value;
                int daysToAdd;
                // TryParse accepts a sign, so a negative count moves the end date back. These are
                // calendar days: 10 days after the 5th of a month is the 15th. A count that would
                // go past year 9999 or before year 1 clears the end date, like a non-number.
                if (int.TryParse(permitsTimeDaysTxtBx.Text, out daysToAdd)
                    && daysToAdd <= (DateTime.MaxValue - startDateValue).TotalDays
                    && -daysToAdd <= (startDateValue - DateTime.MinValue).TotalDays)
                {
                    // Ajouter les jours spécifiés à la date de début et afficher le résultat dans dtpEndDate
                    DateTime newEndDate = startDateValue.AddDays(daysToAdd);
                    dtpEndDate.Value = newEndDate;
                }
                else
                {
                    // Réinitialiser dtpEndDate si la valeur saisie n'est pas un nombre
                    dtpEndDate.Value = null;
                }
            }
        }

        // Méthode appelée lorsque l'utilisateur traîne un élément au-dessus de la liste des documents
        private void SfDataGrid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Vérifie si l'élément déplacé est un fichier
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy; // Permet de copier l'élément dans la liste des documents
            else
                e.Effects = DragDropEffects.None; // Ne permet pas de déposer dans la liste des documents
        }

        // Méthode appelée lorsque l'utilisateur survole la liste avec le document
        private void SfDataGrid_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // DragOver fires repeatedly while the pointer hovers and sets the cursor each time.
            // Setting Effects only in DragEnter would not keep the copy cursor.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) // Si le drop ne contient pas de fichier
                // Le curseur  affichera un cercle barré pour indiquer que le déplacement n'est pas possible
                e.Effects = DragDropEffects.None;
            else
                // Le curseur  affichera un symbole de copie au lieu d'un cercle barré
                e.Effects = DragDropEffects.Copy;
        }

        // Méthode appelée lorsque un document est déposé dans la liste des documents
        private async void SfDataGrid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Obtenir les fichiers déposés
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    // Only the first of several dropped files is handled; the others are ignored.
                    string filePath = files[0]; // Prendre le premier fichier déposé
                    // The extension comes from the dropped file's path and ends the temporary
                    // name.
                    string fileExtension = System.IO.Path.GetExtension(filePath);

                    // Demander confirmation pour déplacer le fichier
                    var result = System.Windows.MessageBox.Show("Voulez-vous déplacer ce fichier?", "Confirmation", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        string createdBy = General.GetUsersInformations.GetUsersInformationsValue.username;

                        var renameResult = System.Windows.MessageBox.Show($"Voici le nom actuel de votre fichier : {System.IO.Path.GetFileName(filePath)}. Voulez-vous le modifier?", "Confirmation", MessageBoxButton.YesNo);
                        if (renameResult == MessageBoxResult.Yes)
                        {
                            // Demander le nouveau nom du fichier
                            var newFileName = Microsoft.VisualBasic.Interaction.InputBox("Entrez le nom souhaité pour le fichier:", "Nom du fichier", System.IO.Path.GetFileName(filePath));
                            // InputBox gives an empty string when it is cancelled: nothing is kept.
                            if (string.IsNullOrEmpty(newFileName))
                            {
                                return;
                            }

                            // Drops wait in this folder until Save moves them into the client's
                            // folder. The folder is created on first use.
                            string tempDirectory = @"F:\CylaLio\TempPermis";
                            if (!System.IO.Directory.Exists(tempDirectory))
                            {
                                System.IO.Directory.CreateDirectory(tempDirectory);
                            }

                            try
                            {
                                // The copy waits under the chosen name, with the dropped file's
                                // extension: Save records that name and gives the file its
                                // formatted one. The database count only grows at Save, so a
                                // formatted name here would be the same for every drop.
                                string tempFileName = System.IO.Path.GetFileNameWithoutExtension(newFileName) + fileExtension;

                                // Construire le chemin de destination pour le fichier déplacé
                                string destinationFilePath = System.IO.Path.Combine(tempDirectory, tempFileName);

                                // Déplacer le fichier déposé vers le dossier temporaire sans le supprimer
                                System.IO.File.Copy(filePath, destinationFilePath, true);
                                droppedFiles.Add(destinationFilePath);

                                // Nothing is written to the database at this point, and the grid
                                // is not updated.
                                System.Windows.MessageBox.Show("Fichier déplacé dans le dossier temporaire. Cliquez sur 'Sauvegarder' pour le déplacer dans le dossier final.");
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show($"Erreur lors du déplacement du fichier: {ex.Message}");
                            }
                        }
                        else
                        {
                            // Déplacer le fichier avec son nom actuel
                            string newFileName = System.IO.Path.GetFileName(filePath);
                            string tempDirectory = @"F:\CylaLio\TempPermis";
                            if (!System.IO.Directory.Exists(tempDirectory))
                            {
                                System.IO.Directory.CreateDirectory(tempDirectory);
                            }

                            try
                            {
                                // The copy waits under the chosen name, with the dropped file's
                                // extension: Save records that name and gives the file its
                                // formatted one. The database count only grows at Save, so a
                                // formatted name here would be the same for every drop.
                                string tempFileName = System.IO.Path.GetFileNameWithoutExtension(newFileName) + fileExtension;

                                // Construire le chemin de destination pour le fichier déplacé
                                string destinationFilePath = System.IO.Path.Combine(tempDirectory, tempFileName);

                                // Déplacer le fichier déposé vers le dossier temporaire sans le supprimer
                                System.IO.File.Copy(filePath, destinationFilePath, true);
                                droppedFiles.Add(destinationFilePath);

                                System.Windows.MessageBox.Show("Fichier déplacé dans le dossier temporaire. Cliquez sur 'Sauvegarder' pour le déplacer dans le dossier final.");
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show($"Erreur lors du déplacement du fichier: {ex.Message}");
                            }
                        }
                    }
                }
            }
        }

        // Méthode pour ajouter un document à la base de données; false quand l'ajout a échoué
        private bool AddDocumentToDatabase(string docName, string docLoc, DateTime docDate, string createdBy)
        {
            // Permit number, client code and client name come from the form at call time, not from
            // the arguments.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();

                    string permitNumber = permitNumberTxtBx.Text;
                    string fileExtension = System.IO.Path.GetExtension(docLoc);
                    string clientCode = codeClientTxtBx.Text;

                    // **Ajout de logs pour debug**
                    Console.WriteLine("Permit Number: " + permitNumber);
                    Console.WriteLine("File Extension: " + fileExtension);
                    Console.WriteLine("Client Code: " + clientCode);

                    // Appel de la méthode pour obtenir la base name complète du fichier avec le format souhaité
                    string dbDocName = FormatDBDocName(docName, createdBy, docDate, permitNumber, fileExtension, clientCode);
                    var clientNameAdd = clientNameCbx.SelectedItem?.ToString();

                    string query = @"INSERT INTO permits_contract_documents 
                            (contractDocName, contractDBDocName, contractDocLoc, contractDocDate, CreatedBy, contractClientName, contractClientCode, contractNumber) 
                           VALUES 
                            (@DocName, @DBDocName, @DocLoc, @DocDate, @CreatedBy, @ClientName, @ClientCode, @ContractNumber)";

                    MySqlCommand command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@DocName", docName);
                    command.Parameters.AddWithValue("@DBDocName", dbDocName); // Utilisation du nouveau nom formaté
                    command.Parameters.AddWithValue("@DocLoc", docLoc);
                    command.Parameters.AddWithValue("@DocDate", docDate);
                    command.Parameters.AddWithValue("@CreatedBy", createdBy);
                    command.Parameters.AddWithValue("@ClientName", clientNameAdd);
                    command.Parameters.AddWithValue("@ClientCode", clientCode);
                    command.Parameters.AddWithValue("@ContractNumber", permitNumberTxtBx.Text);

                    command.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de l'ajout du document à la base de données : {ex.Message}",
                                    "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
        }

        // Méthode pour formater le nom du document selon le format spécifié avec incrémentation
        private string FormatDBDocName(string docName, string createdBy, DateTime docDate, string permitNumber, string fileExtension, string clientCode)
        {
            // Formatage de la date au format AAAAMMJJ
            string dateStr = docDate.ToString("yyyyMMdd");
            // Callers pass the box's own text, so the value is normally unchanged. A different
            // value would fire codeClientTxtBx_TextChanged and reload both vehicle lists.
            codeClientTxtBx.Text = clientCode;

            // Construction du nom de base du document selon le format donné
            string baseName = $"{clientCode}-{permitNumber}-{dateStr}-";

            // Récupérer le nombre de documents existants pour ce permis et ce client avec ce numéro de permis
            int increment = GetDocumentIncrement(baseName);

            // Incrémenter pour assurer que chaque fichier a un numéro unique
            increment += 1;

            // Ajoutez l'incrément au nom de base
            baseName += $"{increment}{fileExtension}";

            // Example: client code C01, permit P9 and two earlier rows give C01-P9-yyyyMMdd-3.pdf,
            // with the day's date in place of yyyyMMdd.
            return baseName;
        }

        // Méthode pour copier un fichier avec le nom formaté dans un dossier spécifique
        private void CopyFileWithFormattedName(string sourceFilePath, string targetDirectory, string formattedFileName)
        {
            // Constuire le chemin complet pour le fichier copié
            string newFilePath = System.IO.Path.Combine(targetDirectory, formattedFileName);

            // Vérifier si le dossier cible existe
            if (!System.IO.Directory.Exists(targetDirectory))
            {
                System.IO.Directory.CreateDirectory(targetDirectory);
            }

            // Copier le fichier vers le nouvel emplacement
            System.IO.File.Copy(sourceFilePath, newFilePath, true);
        }

        // Méthode pour récupérer le nombre de documents existants pour le permis et le client
        private int GetDocumentIncrement(string baseName)
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            // This stays 0 when the query fails, so the caller then produces the suffix 1.
            int increment = 0;

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    string query = "SELECT COUNT(*) FROM permits_contract_documents WHERE contractDBDocName LIKE @BaseName";
                    MySqlCommand command = new MySqlCommand(query, connection);
                    // The trailing % makes this a prefix match. A % or _ inside the client code or
                    // permit number also acts as a LIKE wildcard and widens the count.
                    command.Parameters.AddWithValue("@BaseName", baseName + "%");
                    increment = Convert.ToInt32(command.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération du nombre de documents existants : {ex.Message}",
                                    "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return increment;
        }

        // Méthode pour vérifier l'existence d'un document dans la base de données
        private bool DocumentExistsInDatabase(string docName, MySqlConnection connection)
        {
            string query = "SELECT COUNT(*) FROM permits_contract_documents WHERE contractDBDocName = @DocName";
            MySqlCommand command = new MySqlCommand(query, connection);
            command.Parameters.AddWithValue("@DocName", docName);
            int count = Convert.ToInt32(command.ExecuteScalar());
            return count > 0;
        }

        // Méthode pour formater le nom du document au format désiré pour la base de données
        private string FormatDocumentNameForDatabase(string originalName, DateTime docDate)
        {
            return originalName + "_" + docDate.ToString("yyyyMMdd_HHmmss");
        }

        // Méthode pour enregistrer les nouvelles données du permis dans la base de données MySQL
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Les informations du contrat
            string codeClientSelected = codeClientTxtBx.Text;
            string clientNameSelected = clientNameCbx.SelectedItem?.ToString();
            string stateSelected = contractStateCbx.SelectedItem?.ToString();
            string typeSelected = contractPermitTypeCbx.SelectedItem?.ToString();
            string numberPermit = permitNumberTxtBx.Text;
            string timePermit = permitsTimeDaysTxtBx.Text;
            // GetValueOrDefault is safe here, because the check below rejects missing dates before
            // they are used.
            DateTime dateFrom = dtpStartDate.Value.GetValueOrDefault();
            DateTime dateTo = dtpEndDate.Value.GetValueOrDefault();
            bool renewChecked = contractRenewChkBx.IsChecked.GetValueOrDefault();
            bool isActive = true;

            // Checked before any file is moved, so a refused save leaves the dropped files waiting.
            // Only the client code, the client name and both dates are required. State, type,
            // permit number and day count may still be empty or null.
            if (string.IsNullOrEmpty(codeClientSelected) || string.IsNullOrEmpty(clientNameSelected)
                || !dtpStartDate.Value.HasValue || !dtpEndDate.Value.HasValue)
            {
                MessageBox.Show("Veuillez remplir tous les champs du contrat.");
                return;
            }

            // Déplacer les fichiers temporaires après vérification des informations du contrat
            string permisDirectory = @"F:\CylaLio\Permis";

            try
            {
                // Récupérer les informations nécessaires pour déplacer les fichiers
                string permitNumber = permitNumberTxtBx.Text; // Le numéro du permis
                string clientCode = codeClientTxtBx.Text; // Le code du client
                string createdBy = General.GetUsersInformations.GetUsersInformationsValue.username; // Auteur

                // Documents are filed per client in a subfolder named by the client code. An empty
                // code makes Combine return the Permis folder itself.
                string clientDirectory = System.IO.Path.Combine(permisDirectory, clientCode);
                if (!System.IO.Directory.Exists(clientDirectory))
                {
                    System.IO.Directory.CreateDirectory(clientDirectory);
                }

                // Déplacer les fichiers déposés dans cette fenêtre depuis TempPermis vers Permis
                foreach (var tempFilePath in new List<string>(droppedFiles))
                {
                    string fileExtension = System.IO.Path.GetExtension(tempFilePath);
                    string originalFileName = System.IO.Path.GetFileNameWithoutExtension(tempFilePath);
                    string formattedFileName = FormatDBDocName(originalFileName, createdBy, DateTime.Now, permitNumber, fileExtension, clientCode);

                    string destinationFilePath = System.IO.Path.Combine(clientDirectory, formattedFileName);

                    // Déplacer le fichier
                    System.IO.File.Move(tempFilePath, destinationFilePath);

                    // Ajouter les informations du document à la base de données après le déplacement réussi.
                    // When that fails, the file goes back to wait in the temp folder, no success is
                    // shown and the contract is not saved.
                    if (!AddDocumentToDatabase(originalFileName, destinationFilePath, DateTime.Now, createdBy))
                    {
                        System.IO.File.Move(destinationFilePath, tempFilePath);
                        return;
                    }
                    droppedFiles.Remove(tempFilePath);
                }

                // Message de succès après l'ajout du fichier et la mise à jour de la base de données
                System.Windows.MessageBox.Show("Fichier(s) déplacé(s) et enregistré(s) dans la base de données avec succès!");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erreur lors du déplacement du fichier: " + ex.Message);
            }

            // À partir d'ici le code continue avec l'enregistrement du contrat

            string connectionString = _configuration.GetConnectionString("LocalDb");

            string insertPermitQuery = @"INSERT INTO permits_contract (contractClient, contractClientName, contractState, contractType, contractNumber, 
                  contractTime, contractDateFrom, contractDateTo, contractRenew, IsActive) 
                  VALUES (@Client, @ClientName, @State, @Type, @Number, @Time, @DateFrom, @DateTo, @Renew, @IsActive)";

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();

                    MySqlCommand command = new MySqlCommand(insertPermitQuery, connection);
                    command.Parameters.AddWithValue("@Client", codeClientSelected);
                    command.Parameters.AddWithValue("@ClientName", clientNameSelected);
                    command.Parameters.AddWithValue("@State", stateSelected);
                    command.Parameters.AddWithValue("@Type", typeSelected);
                    command.Parameters.AddWithValue("@Number", numberPermit);
                    // The day count is stored as the raw text typed, without being parsed.
                    command.Parameters.AddWithValue("@Time", timePermit);
                    command.Parameters.AddWithValue("@DateFrom", dateFrom);
                    command.Parameters.AddWithValue("@DateTo", dateTo);
                    command.Parameters.AddWithValue("@Renew", renewChecked);
                    // A new contract is always saved as active.
                    command.Parameters.AddWithValue("@IsActive", isActive);

                    int rowsAffected = command.ExecuteNonQuery();
                    if (rowsAffected > 0)
                    {
                        MessageBox.Show("Contrat enregistré avec succès.");
                        // navFromClients was read once at construction from NavFromClients.
                        ReturnAfterSave(this, navFromClients);
                    }
                    else
                    {
                        MessageBox.Show("Échec de l'enregistrement du contrat.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de l'enregistrement du contrat : {ex.Message}",
                                    "Erreur de base de données", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void LoadUnitTractorCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    // The list is filtered on the client code shown. An empty code returns no rows
                    // and leaves the list empty.
                    string query = "SELECT * FROM clients_vehicles WHERE ClientVehicleType = 'Tractor' AND ClientCode = @clientCode ORDER BY clientVehicleUnit ASC";
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@clientCode", codeClientTxtBx.Text);
                    MySqlDataReader reader = command.ExecuteReader();
                    contractUnitTractorCbx.Items.Clear();
                    while (reader.Read())
                    {
                        contractUnitTractorCbx.Items.Add(reader["ClientVehicleUnit"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération des données du terme de paiement : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private void LoadUnitTrailerCbx()
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM clients_vehicles WHERE ClientVehicleType = 'Trailer' AND ClientCode = @clientCode ORDER BY clientVehicleUnit ASC";
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@clientCode", codeClientTxtBx.Text);
                    MySqlDataReader reader = command.ExecuteReader();
                    contractUnitTrailerCbx.Items.Clear();
                    while (reader.Read())
                    {
                        contractUnitTrailerCbx.Items.Add(reader["ClientVehicleUnit"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la récupération des données du terme de paiement : {ex.Message}",
                                    "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// This runs on every change of the code, including the change made when a client is
        /// selected.
        /// </summary>
        private void codeClientTxtBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadUnitTractorCbx();
            LoadUnitTrailerCbx();
        }

        private void fleetChkBx_Checked(object sender, RoutedEventArgs e)
        {
            // The combo box is not editable, so its text is empty exactly when no client is
            // selected.
            if (clientNameCbx.Text == "")
            {
                MessageBox.Show("Veuillez choisir un client !", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Fleet mode replaces each unit list with the single client code and selects it.
            // Unchecking reloads the lists from the database and drops that entry.
            contractUnitTractorCbx.Items.Clear();
            contractUnitTractorCbx.Items.Add(codeClientTxtBx.Text);
            contractUnitTractorCbx.SelectedIndex = 0;
            contractUnitTrailerCbx.Items.Clear();
            contractUnitTrailerCbx.Items.Add(codeClientTxtBx.Text);
            contractUnitTrailerCbx.SelectedIndex = 0;
        }

        private void fleetChkBx_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadUnitTractorCbx();
            LoadUnitTrailerCbx();
        }
    }
}
