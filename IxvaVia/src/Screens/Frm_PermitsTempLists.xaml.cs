/*
 * Lists temporary permit contracts from the permitstemp_contract table of the "LocalDb" MySQL
 * database in an SfDataGrid and shows the table's row count in lblRowCount. A double click opens
 * the selected row in Frm_PermitsModify, and the list reloads and reappears once that window
 * closes. The constructor sets _configuration first, since FillGrid and GetRowCount each open
 * their own connection from it. Every row is listed, because this screen has no active filter, no
 * archive action and no delete action.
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
    /// Logique d'interaction pour Frm_PermitsTempLists.xaml
    /// </summary>
    public partial class Frm_PermitsTempLists : Window
    {
        /// <summary>
        /// Set once in the constructor, either from appsettings.json or from the login-time
        /// settings; every query reads its "LocalDb" connection string.
        /// </summary>
        private readonly IConfiguration _configuration;


        public Frm_PermitsTempLists()
        {
            InitializeComponent();

            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            try
            {
                // With optional: true a missing file does not throw, so the catch is reached by
                // errors such as a malformed appsettings.json.
                _configuration = builder.Build();

                // Vérifiez les données de configuration
                var connectionStrings = _configuration.GetSection("ConnectionStrings").GetChildren();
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

            // Runs only after _configuration is set; GetRowCount also writes the count into
            // lblRowCount.
            FillGrid();
            GetRowCount();
        }

        /// <summary>
        /// Counts every row of permitstemp_contract; on a failure the error is shown and the label
        /// then reads 0 lines.
        /// </summary>
        private int GetRowCount()
        {
            int count = 0;

            using (MySqlConnection LocalDbConn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT COUNT(*) FROM permitstemp_contract";
                    LocalDbConn.Open();

                    // ExecuteScalar yields the single COUNT(*) value, which is converted to int
                    // for the label and the return value.
                    count = Convert.ToInt32(new MySqlCommand(query, LocalDbConn).ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nombre d'entrées dans la table : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    LocalDbConn.Close();
                }
            }

            // Mettre à jour le contenu du Label pour afficher le nombre de lignes
            lblRowCount.Content = $"{count} lignes dans la table 'permis'";

            // The label has already been updated by this point, so callers need not use the
            // returned value.
            return count;
        }


        /// <summary>
        /// The selected item must be a DataRowView, as the grid is bound to a DataTable's
        /// DefaultView; anything else opens nothing.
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
                    Hide();
                    // ShowDialog blocks until Frm_PermitsModify closes, so the FillGrid below
                    // reloads the rows after any change made there, and the list shows again.
                    frmPermitsModify.ShowDialog();

                    FillGrid();
                    // The count label is not refreshed here, so it still shows the count from when
                    // the window was opened.
                    Show();
                }
            }
        }

        /// <summary>
        /// Loads every row ordered by contractDateTo, earliest first; ItemsSource changes only
        /// after Fill succeeds, so an error leaves the previous rows in place.
        /// </summary>
        public void FillGrid()
        {
            using (MySqlConnection LocalDbConn = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM permitstemp_contract ORDER BY contractDateTo ASC";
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
        /// Frm_PermitsAdd opens with Show, so this method returns at once and the list is not
        /// reloaded after the add.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Frm_PermitsAdd permitsAdd = new Frm_PermitsAdd();
            Hide();
            permitsAdd.Show();
        }
    }
}
