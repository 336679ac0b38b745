using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Configuration;
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using IxvaVia.Functions;

namespace IxvaVia.Screens.Config
{
    /// <summary>
    /// Logique d'interaction pour Frm_Config_PaymentType.xaml
    /// </summary>
    public partial class Frm_Config_PaymentType : Window
    {
        /// <summary>
        /// The configuration is read once here and reused by every handler. The "LocalDb"
        /// connection string is looked up again for each operation.
        /// </summary>
        private readonly IConfiguration _configuration;
        public Frm_Config_PaymentType()
        {
            InitializeComponent();
            // This must run before Fnc_Global.Configuration is read on the next line, so the field
            // gets the initialized configuration.
            Fnc_Global.InitializeConfiguration();
            _configuration = Fnc_Global.Configuration;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LoadDataGrid()
        {
            // Obtenir la chaîne de connexion à partir du fichier appsettings.json
            string connectionString = _configuration.GetConnectionString("LocalDb");

            // Créer une connexion MySQL
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    // Requête pour sélectionner tous les types de paiement dont IsActive = 1
                    string query = "SELECT * FROM clients_paymenttype WHERE IsActive = 1 ORDER BY paymentType ASC";

                    // Ouvrir la connexion
                    connection.Open();

                    // Exécuter la requête
                    MySqlCommand command = new MySqlCommand(query, connection);

                    // Créer une table pour stocker les données
                    DataTable dataTable = new DataTable();
                    // The connection is already open, so Fill uses it as it is. The using block
                    // disposes it after the finally block closes it.
                    MySqlDataAdapter dataAdapter = new MySqlDataAdapter(command);

                    // Remplir la table avec les résultats de la requête
                    dataAdapter.Fill(dataTable);

                    // Définir la source de données du DataGrid
                    sfDataGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    // On failure the grid keeps whatever it showed before.
                    MessageBox.Show($"Erreur lors de la connexion à la base de données interne : {ex.Message}", "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Fermer la connexion
                    connection.Close();
                }
            }
        }

        private void sfDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is first filled when the grid loads, not when the window is constructed.
            LoadDataGrid();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Nothing reaches the database unless the name is non-blank.
            if (ValidateFields())
            {
                // Obtenir la chaîne de connexion à partir du fichier appsettings.json
                string connectionString = _configuration.GetConnectionString("LocalDb");

                // Créer une connexion MySQL
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    // The name is stored as typed, without trimming. IsActive is fixed to 1 so the
                    // new row appears in the list. Duplicate names are not checked here, and any
                    // database error ends in the catch below.
                    try
                    {
                        // Ouvrir la connexion
                        connection.Open();

                        // Requête d'insertion avec les nouveaux champs
                        string query = "INSERT INTO clients_paymenttype (paymentType, IsActive) VALUES (@paymentType, 1)";

                        // Créer la commande avec la requête et la connexion
                        MySqlCommand command = new MySqlCommand(query, connection);

                        // Ajouter les paramètres pour éviter les injections SQL
                        command.Parameters.AddWithValue("@paymentType", paymentTypeTxtBx.Text);

                        // Exécuter la commande
                        int rowsAffected = command.ExecuteNonQuery();

                        // Vérifier si les données ont été insérées
                        if (rowsAffected > 0)
                        {
                            MessageBox.Show("Données ajoutées avec succès !");
                            // The text box keeps its content after a successful add.
                            LoadDataGrid();
                        }
                        else
                        {
                            MessageBox.Show("Aucune donnée n'a été ajoutée !");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de l'ajout de données : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private bool ValidateFields()
        {
            // Whitespace-only input counts as empty: "   " is refused, while " x " passes and is
            // stored with its spaces.
            if (string.IsNullOrWhiteSpace(paymentTypeTxtBx.Text))
            {
                MessageBox.Show("Tous les champs sont obligatoires.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Double-click enters edit mode. The name is re-read from the database by id rather than
        /// taken from the grid row, so the box shows the stored value.
        /// </summary>
        private void sfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sfDataGrid.SelectedItem != null)
            {
                var selectedRow = sfDataGrid.SelectedItem as DataRowView;
                // The item is a DataRowView because LoadDataGrid binds a DataView, and the id
                // column comes from SELECT *.
                int selectedId = Convert.ToInt32(selectedRow["id"]);

                // Obtenir la chaîne de connexion à partir du fichier appsettings.json
                string connectionString = _configuration.GetConnectionString("LocalDb");

                // Créer une connexion MySQL
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        // Ouvrir la connexion
                        connection.Open();

                        // Requête pour récupérer le type de paiement
                        string query = "SELECT paymentType FROM clients_paymenttype WHERE id = @id";

                        // Créer la commande avec la requête et la connexion
                        MySqlCommand command = new MySqlCommand(query, connection);

                        // Ajouter les paramètres pour éviter les injections SQL
                        command.Parameters.AddWithValue("@id", selectedId);

                        // Exécuter la commande
                        var result = command.ExecuteScalar();
                        // ExecuteScalar returns null when no row has this id, for example if it
                        // was deleted since the grid loaded. A NULL name comes back as DBNull, not
                        // null, and shows as an empty string.
                        if (result != null)
                        {
                            string paymentTypeValue = result.ToString();
                            // Insérer le type de paiement dans la textbox
                            paymentTypeTxtBx.Text = paymentTypeValue;

                            // Remplacer les boutons "Ajouter" et "Fermer" par les boutons Modifier et Annuler
                            btnAdd.Visibility = Visibility.Collapsed;
                            // With Ajouter and Fermer hidden, Modifier and Annuler are the only
                            // buttons that leave edit mode.
                            btnCancel.Visibility = Visibility.Collapsed;
                            btnModify.Visibility = Visibility.Visible;
                            btnCancelModif.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            MessageBox.Show("Aucun Type de paiement sélectionné", "Erreur de clientCode", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de la récupération du type de paiement : {ex.Message}", "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        // Fermer la connexion
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the row selected at the moment of the click, not necessarily the one
        /// double-clicked. Changing the selection in between changes which row is updated.
        /// </summary>
        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            // Obtenir la chaîne de connexion à partir du fichier appsettings.json
            string connectionString = _configuration.GetConnectionString("LocalDb");

            // The name is checked as on add, and a cleared selection updates nothing.
            var selectedRow = sfDataGrid.SelectedItem as DataRowView;
            if (!ValidateFields())
            {
                return;
            }
            if (selectedRow == null)
            {
                MessageBox.Show("Veuillez sélectionner un type de paiement à modifier.", "Sélection requise", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            int selectedId = Convert.ToInt32(selectedRow["id"]);

            // Créer une connexion MySQL
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                // Only the name changes. IsActive keeps its current value.
                try
                {
                    // Requête pour mettre à jour les informations du type de paiement
                    string updateQuery = @"
                UPDATE clients_paymenttype 
                SET 
                    paymentType = @paymentType
                WHERE 
                    id = @id";

                    // Ouvrir la connexion
                    connection.Open();

                    // Créer la commande avec la requête de mise à jour et la connexion
                    MySqlCommand updateCommand = new MySqlCommand(updateQuery, connection);

                    // Ajouter les paramètres pour la mise à jour
                    updateCommand.Parameters.AddWithValue("@paymentType", paymentTypeTxtBx.Text);

                    // Assurez-vous que les IDs sont des entiers valides
                    updateCommand.Parameters.AddWithValue("@id", selectedId); // ID utilisé pour filtrer la ligne à mettre à jour

                    // Exécuter la commande de mise à jour
                    updateCommand.ExecuteNonQuery();

                    // Afficher un message de confirmation ou effectuer une autre action après la mise à jour
                    MessageBox.Show("Les informations de paiements ont été mises à jour avec succès.", "Mise à jour réussie", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Recharger les données pour mettre à jour le DataGrid
                    LoadDataGrid();

                    // Remettre les boutons "Ajouter" et "Fermer" à la place des boutons Modifier et Annuler
                    btnAdd.Visibility = Visibility.Visible;
                    // Add mode is restored only after the update and reload succeed. If anything
                    // throws, the form stays in edit mode with the typed text.
                    btnCancel.Visibility = Visibility.Visible;
                    btnModify.Visibility = Visibility.Collapsed;
                    btnCancelModif.Visibility = Visibility.Collapsed;
                    paymentTypeTxtBx.Clear();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la mise à jour des informations du type de paiement : {ex.Message}", "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Fermer la connexion
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The database is left untouched. The reload only refreshes the list before add mode
        /// resumes.
        /// </summary>
        private void btnCancelModif_Click(object sender, RoutedEventArgs e)
        {
            btnAdd.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Visible;
            btnModify.Visibility = Visibility.Collapsed;
            btnCancelModif.Visibility = Visibility.Collapsed;

            // Recharger les données pour mettre à jour le DataGrid
            LoadDataGrid();

            paymentTypeTxtBx.Clear();
        }

        /// <summary>
        /// Confirmation is asked before the selection is checked, so with nothing selected the
        /// warning appears only after answering Yes.
        /// </summary>
        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Afficher un message de confirmation
            var confirmation = MessageBox.Show("Voulez-vous vraiment supprimer ce type de paiement?", "Confirmation", MessageBoxButton.YesNo);
            if (confirmation == MessageBoxResult.Yes)
            {
                if (sfDataGrid.SelectedItem != null)
                {
                    var selectedRow = sfDataGrid.SelectedItem as DataRowView;
                    int selectedId = Convert.ToInt32(selectedRow["id"]);

                    // Obtenir la chaîne de connexion à partir du fichier appsettings.json
                    string connectionString = _configuration.GetConnectionString("LocalDb");

                    // Créer une connexion MySQL
                    using (MySqlConnection connection = new MySqlConnection(connectionString))
                    {
                        // The row is removed outright, not marked IsActive = 0. When no row
                        // matches, nothing is reloaded and no message is shown.
                        try
                        {
                            // Requête pour supprimer l'enregistrement
                            string deleteQuery = "DELETE FROM clients_paymenttype WHERE id = @id";

                            // Ouvrir la connexion
                            connection.Open();

                            // Créer la commande avec la requête de suppression et la connexion
                            MySqlCommand deleteCommand = new MySqlCommand(deleteQuery, connection);

                            // Ajouter les paramètres pour éviter les injections SQL
                            deleteCommand.Parameters.AddWithValue("@id", selectedId);

                            // Exécuter la commande de suppression
                            int rowsAffected = deleteCommand.ExecuteNonQuery();

                            // Vérifier si l'enregistrement a été supprimé avec succès
                            if (rowsAffected > 0)
                            {
                                // Recharger les données pour mettre à jour le DataGrid
                                LoadDataGrid();

                                // Afficher un message de confirmation
                                MessageBox.Show("Le client a été supprimé avec succès.", "Suppression réussie", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Afficher un message d'erreur
                            MessageBox.Show($"Erreur lors de la suppression du type de paiement: {ex.Message}", "Erreur de suppression", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            // Fermer la connexion
                            connection.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Veuillez sélectionner un type de paiement à supprimer.", "Sélection requise", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The menu lives in the window resources and is not attached to the grid, so it is opened
        /// here by hand. Delete acts on whichever row is selected when the menu item is clicked.
        /// </summary>
        private void sfDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                (Resources["DataGridContextMenu"] as ContextMenu).IsOpen = true;
            }
        }
    }
}
