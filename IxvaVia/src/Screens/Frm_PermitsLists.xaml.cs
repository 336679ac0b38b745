/*
 * Lists permit contracts from the permits_contract table of the MySQL database named by the
 * "LocalDb" connection string in an SfDataGrid, and lets the user open a row for editing, add one,
 * archive or delete one, or go back to the dashboard. The constructor sets _configuration before
 * anything else runs, and every query method opens and releases its own connection from it.
 * FillGrid shows active rows only, and FillGridWithInactiveData shows every row; inactiveChkBx
 * picks between them. After an archive or a delete, FillGridAsChecked reloads whichever view the
 * box currently selects.
 */
using static IxvaVia.General.NavChecker;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_PermitsLists.xaml
    /// </summary>
    public partial class Frm_PermitsLists : Window
    {

        /// <summary>
        /// Read by every query method for the "LocalDb" connection string; set once in the
        /// constructor, either from appsettings.json or from the login-time settings.
        /// </summary>
        private readonly IConfiguration _configuration;

        public Frm_PermitsLists()
        {
            InitializeComponent();

            // With optional: true a missing appsettings.json does not throw, so the catch below is
            // reached by errors such as a malformed file, not by an absent one.
            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            try
            {
                _configuration = builder.Build();

                // Vérifiez les données de configuration
                var connectionStrings = _configuration.GetSection("ConnectionStrings").GetChildren();
                // Only the keys of the ConnectionStrings section are written to the console, never
                // the connection strings themselves.
                foreach (var connectionString in connectionStrings)
                {
                    Console.WriteLine(connectionString.Key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Both paths above have set _configuration by this point, which FillGrid and
            // GetRowCount need; Window_Loaded runs FillGrid once more when the window appears.
            FillGrid();
            GetRowCount();
        }

        /// <summary>
        /// Counts every row of permits_contract, archived ones included, since the query has no
        /// IsActive filter; if the query fails, the error is shown and 0 is returned.
        /// </summary>
        private int GetRowCount()
        {
            int count = 0;

            using (MySqlConnection LocalDbConn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM permits_contract";
                    LocalDbConn.Open();

                    // ExecuteScalar returns the single COUNT(*) value, which Convert.ToInt32 turns
                    // into an int.
                    count = Convert.ToInt32(new MySqlCommand(query, LocalDbConn).ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nombre d'entrées dans la table : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Closing here and the using block's dispose together release the connection
                    // whether or not the query threw.
                    LocalDbConn.Close();
                }
            }

            return count;
        }

        /// <summary>
        /// The selected item is a DataRowView because the fill methods bind the grid to a
        /// DataTable's DefaultView; any other item type falls through the null check and nothing
        /// opens.
        /// </summary>
        private void sfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is SfDataGrid dataGrid && dataGrid.SelectedItem != null)
            {
                // Récupérer l'élément sélectionné
                var selectedRow = dataGrid.SelectedItem as DataRowView;
                if (selectedRow != null)
                {
                    // Récupérer l'identifiant du client du permis sélectionné
                    string permitNumber = selectedRow["contractNumber"].ToString();
                    string contractClient = selectedRow["contractClient"].ToString();

                    // Créer une instance de la fenêtre Frm_PermitsModify en passant l'identifiant du client
                    Frm_PermitsModify frmPermitsModify = new Frm_PermitsModify(permitNumber, contractClient);

                    // Afficher la fenêtre sans fermer la fenêtre actuelle
                    NavigationPermits.NavFromClients = false;
                    Hide();
                    // ShowDialog blocks until Frm_PermitsModify closes, so the reload below sees
                    // any change made there.
                    frmPermitsModify.ShowDialog();

                    // This reload shows active rows only, whatever inactiveChkBx currently says.
                    FillGrid();
                }
            }
        }

        /// <summary>
        /// Loads rows with IsActive = true, earliest contractDateTo first; ItemsSource is replaced
        /// only after Fill succeeds, so on an error the grid keeps its previous rows.
        /// </summary>
        public void FillGrid()
        {
            using (MySqlConnection LocalDbConn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM permits_contract WHERE IsActive = true ORDER BY contractDateTo ASC";
                    LocalDbConn.Open();

                    MySqlCommand cmd = new MySqlCommand(query, LocalDbConn);

                    DataTable dataTable = new DataTable();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                    adapter.Fill(dataTable);

                    sfDataGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la connexion à la base de données interne : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    LocalDbConn.Close();
                }
            }

        }

        /// <summary>
        /// The same load as FillGrid but without the IsActive filter, so archived rows appear
        /// alongside active ones in one contractDateTo order.
        /// </summary>
        public void FillGridWithInactiveData()
        {
            using (MySqlConnection LocalDbConn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM permits_contract ORDER BY contractDateTo ASC";
                    LocalDbConn.Open();

                    MySqlCommand cmd = new MySqlCommand(query, LocalDbConn);

                    DataTable dataTable = new DataTable();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                    adapter.Fill(dataTable);

                    sfDataGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la connexion à la base de données interne : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    LocalDbConn.Close();
                }
            }

        }


        /// <summary>
        /// A new dashboard is created on each click, and this window is hidden, not closed.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_Dashboard frm_Dashboard = new Frm_Dashboard();
            Hide();
            frm_Dashboard.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillGrid();
        }

        /// <summary>
        /// Show returns at once, so the grid is not reloaded here after an add.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Frm_PermitsAdd permitsAdd = new Frm_PermitsAdd();
            Hide();
            permitsAdd.Show();
        }



        /// <summary>
        /// Two prompts decide the action: after a first Yes, a second Yes archives the selected row
        /// by clearing IsActive, and No deletes it permanently. With no row selected, either choice
        /// does nothing after the prompts.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            // Afficher la boîte de dialogue de confirmation
            var confirmationResult = MessageBox.Show("Voulez-vous vraiment supprimer ce permis?", "Confirmation", MessageBoxButton.YesNo);

            if (confirmationResult == MessageBoxResult.Yes)
            {
                var confirmArchiveResult = MessageBox.Show("Avant de supprimer, voulez-vous l'archiver à la place?", "Confirmation", MessageBoxButton.YesNo);

                if (confirmArchiveResult == MessageBoxResult.Yes)
                {
                    if (sfDataGrid.SelectedItem != null)
                    {
                        // The row is found by its id column, read from the DataRowView that backs
                        // the selected grid item.
                        int idToArchive = Convert.ToInt32((sfDataGrid.SelectedItem as DataRowView)["id"]);

                        using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
                        {
                            try
                            {
                                // Archiving keeps the row in the table: FillGrid no longer shows
                                // it, but FillGridWithInactiveData still does.
                                string query = "UPDATE permits_contract SET IsActive = 0 WHERE id = @id";
                                connection.Open();

                                MySqlCommand cmd = new MySqlCommand(query, connection);
                                cmd.Parameters.AddWithValue("@id", idToArchive);

                                // ExecuteNonQuery returns the number of rows changed; 0 means no
                                // row had this id, and then there is neither a refresh nor a
                                // message.
                                if (cmd.ExecuteNonQuery() > 0)
                                {
                                    // Reloading through FillGridAsChecked keeps the view matching
                                    // the checkbox, so an archived row stays visible when inactive
                                    // rows are shown.
                                    FillGridAsChecked(); // Mettre à jour la grille ou la source de données
                                    MessageBox.Show("Le permis a été archivé avec succès.", "Archivation réussie", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Erreur lors de la archivation du permis: " + ex.Message, "Erreur d'archivation", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            finally
                            {
                                connection.Close();
                            }
                        }
                    }
                }
                else
                {
                    if (sfDataGrid.SelectedItem != null)
                    {
                        int idToDelete = Convert.ToInt32((sfDataGrid.SelectedItem as DataRowView)["id"]);

                        using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
                        {
                            try
                            {
                                // Unlike the archive branch, this removes the row from
                                // permits_contract for good, and no view can show it again.
                                string query = "DELETE FROM permits_contract WHERE id = @id";
                                connection.Open();

                                MySqlCommand cmd = new MySqlCommand(query, connection);
                                cmd.Parameters.AddWithValue("@id", idToDelete);

                                if (cmd.ExecuteNonQuery() > 0)
                                {
                                    // The deleted row drops out of whichever view inactiveChkBx
                                    // selects.
                                    FillGridAsChecked(); // Mettre à jour la grille ou la source de données
                                    MessageBox.Show("Le permis a été supprimé avec succès.", "Suppression réussie", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Erreur lors de la suppression du permis: " + ex.Message, "Erreur de suppression", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            finally
                            {
                                connection.Close();
                            }
                        }
                    }
                }
            }
            else
            {
                // L'utilisateur a cliqué sur "Non" dans la boîte de dialogue de confirmation
                MessageBox.Show("Veuillez sélectionner un client à supprimer.", "Sélection requise", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The context menu comes from the window's resources under the key "DataGridContextMenu"
        /// and is opened on each right-button press over the grid.
        /// </summary>
        private void sfDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // Afficher le ContextMenu
                var contextMenu = this.Resources["DataGridContextMenu"] as ContextMenu;
                contextMenu.IsOpen = true;
            }
        }

        private void inactiveChkBx_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box switches the grid to every row, archived ones included.
            FillGridWithInactiveData();
        }

        private void inactiveChkBx_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking returns the grid to active rows only.
            FillGrid();
        }

        /// <summary>
        /// Reloads the rows that inactiveChkBx asks for, as its two handlers do.
        /// </summary>
        private void FillGridAsChecked()
        {
            // IsChecked is a nullable bool, so == true treats the indeterminate null state the
            // same as unchecked.
            if (inactiveChkBx.IsChecked == true)
            {
                FillGridWithInactiveData();
            }
            else
            {
                FillGrid();
            }
        }
    }
}
