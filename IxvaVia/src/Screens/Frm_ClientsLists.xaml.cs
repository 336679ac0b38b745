/*
 * Lists active clients from the clients table in a Syncfusion grid and routes row actions to other
 * windows. FillGrid loads the grid using the LocalDb connection string from Fnc_Global's
 * configuration. It runs in the constructor, on Window_Loaded, and again after a child window
 * closes or a client is deleted. The selected client's id and code reach other screens through the
 * static Clients.ClientsSettings: this window copies those values into its fields when it is
 * created, and its handlers write new values back. Deleting a client only sets IsActive to 0, and
 * FillGrid's filter then hides that row.
 */
using IxvaVia.Functions;
using IxvaVia.General.Clients;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace IxvaVia.Screens
{
    public partial class Frm_ClientsLists : Window
    {
        /// <summary>
        /// Assigned once in the constructor from Fnc_Global.Configuration; every query in this
        /// window takes its LocalDb connection string from it.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        /// <summary>
        /// These initializers copy the static ClientsSettings values once, when the window is
        /// constructed; later changes to ClientsSettings do not reach these fields.
        /// SfDataGrid_MouseDoubleClick overwrites them from the selected database row.
        /// </summary>
        private int clientId = Clients.ClientsSettings.Id;
        private string clientName = Clients.ClientsSettings.clientName;
        private string clientCode = Clients.ClientsSettings.clientCode;
        private string clientWebsite = Clients.ClientsSettings.clientWebsite;
        private string clientPhone = Clients.ClientsSettings.clientPhone;
        private string clientPaymentType = Clients.ClientsSettings.clientPaymentType;
        private string clientPaymentTerm = Clients.ClientsSettings.clientPaymentTerm;
        private string clientAddressLine1 = Clients.ClientsSettings.clientAddressLine1;
        private string clientAddressLine2 = Clients.ClientsSettings.clientAddressLine2;
        private string clientEmail = Clients.ClientsSettings.clientEmail;
        private string clientTransportType = Clients.ClientsSettings.clientTransportType;
        private string clientDBA = Clients.ClientsSettings.clientDBA;
        private string clientPrincipalName = Clients.ClientsSettings.clientPrincipalName;
        private string clientPrincipalCellPhone = Clients.ClientsSettings.clientPrincipalCellPhone;
        private string clientSecondContactName = Clients.ClientsSettings.clientSecondContactName;
        private string clientSecondContactEmail = Clients.ClientsSettings.clientSecondContactEmail;
        private string clientFaxPhone = Clients.ClientsSettings.clientFaxPhone;
        private string clientOtherPhone = Clients.ClientsSettings.clientOtherPhone;
        /// <summary>
        /// Nullable, so a NULL NEQ column can be held as null instead of a number.
        /// </summary>
        private long? clientNEQ = Clients.ClientsSettings.clientNEQ;
        private string clientPostalCode = Clients.ClientsSettings.clientPostalCode;
        private string clientComments = Clients.ClientsSettings.clientComments;
        private string clientCDL = Clients.ClientsSettings.clientCDL;
        private string clientCNESST = Clients.ClientsSettings.clientCNESST;
        private bool isActive = Clients.ClientsSettings.IsActive;

        public Frm_ClientsLists()
        {
            InitializeComponent();
            // Called before Fnc_Global.Configuration is read and before FillGrid, which needs the
            // connection string from it.
            Fnc_Global.InitializeConfiguration();
            _configuration = Fnc_Global.Configuration;
            FillGrid();
            GetRowCount();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Remplir la DataGrid avec les données de la base de données
            FillGrid();
        }

        public void FillGrid()
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    // Only rows with IsActive = 1 are shown, sorted by name, so clients
                    // soft-deleted by MenuItem_Delete_Click disappear here.
                    string selectQuery = "SELECT * FROM clients WHERE IsActive = 1 ORDER BY clientName";

                    connection.Open();

                    MySqlCommand command = new MySqlCommand(selectQuery, connection);

                    // Binding the DataTable's DefaultView makes each grid item a DataRowView,
                    // which is why the handlers cast SelectedItem to DataRowView and read its "id"
                    // column.
                    DataTable dataTable = new DataTable();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(command);
                    adapter.Fill(dataTable);

                    // On any failure the grid keeps its previous ItemsSource, and only the message
                    // box is shown.
                    sfDataGrid.ItemsSource = dataTable.DefaultView;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la connexion à la base de données interne : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Counts every client row, inactive ones included, unlike FillGrid; returns 0 if the query
        /// fails.
        /// </summary>
        private int GetRowCount()
        {
            int rowCount = 0;

            string connectionString = _configuration.GetConnectionString("LocalDb");
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    string countQuery = "SELECT COUNT(*) FROM clients";

                    connection.Open();

                    rowCount = Convert.ToInt32(new MySqlCommand(countQuery, connection).ExecuteScalar());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération du nombre d'entrées dans la table : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }

            return rowCount;
        }

        private void SfDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Vérifie si le bouton droit a été cliqué
            if (e.ChangedButton == MouseButton.Right)
            {
                // The context menu is taken from the window's resources by key and opened directly
                // rather than attached to the grid.
                var contextMenu = (System.Windows.Controls.ContextMenu)this.Resources["DataGridContextMenu"];

                contextMenu.IsOpen = true;
            }
        }

        private void MenuItem_Vehicles_Click(object sender, RoutedEventArgs e)
        {
            if (sfDataGrid.SelectedItem != null)
            {
                // The handler does nothing when no row is selected; otherwise the row's id is
                // published to ClientsSettings before the query runs.
                var selectedRowId = Convert.ToInt32(((DataRowView)sfDataGrid.SelectedItem)["id"]);

                Clients.ClientsSettings.Id = selectedRowId;

                string connectionString = _configuration.GetConnectionString("LocalDb");
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        string query = "SELECT clientCode FROM clients WHERE id = @id";

                        connection.Open();

                        MySqlCommand command = new MySqlCommand(query, connection);
                        command.Parameters.AddWithValue("@id", selectedRowId);

                        // ExecuteScalar returns null when no client has this id, which leads to
                        // the error branch. A NULL clientCode column comes back as DBNull, which
                        // is not null, so the vehicles window still opens with an empty code.
                        object clientCodeObject = command.ExecuteScalar();
                        Clients.ClientsSettings.clientCode = clientCodeObject?.ToString();

                        if (clientCodeObject != null)
                        {
                            Frm_ClientsVehicles frm_ClientsVehicles = new Frm_ClientsVehicles(Clients.ClientsSettings.clientCode);
                            this.Hide();
                            // ShowDialog blocks until the vehicles window closes; FillGrid then
                            // reloads the grid so it reflects any changes made there.
                            frm_ClientsVehicles.ShowDialog();
                            FillGrid();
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
                        connection.Close();
                    }
                }
            }
        }

        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked before the selection is checked, so with no row selected the
            // user confirms and then sees the selection warning.
            if (MessageBox.Show("Voulez-vous vraiment supprimer ce client?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (sfDataGrid.SelectedItem != null)
                {
                    var selectedRowId = Convert.ToInt32(((DataRowView)sfDataGrid.SelectedItem)["id"]);

                    string connectionString = _configuration.GetConnectionString("LocalDb");
                    using (MySqlConnection connection = new MySqlConnection(connectionString))
                    {
                        try
                        {
                            // A soft delete: the row stays in the table, and the IsActive filter
                            // in FillGrid removes it from the list.
                            string updateQuery = "UPDATE clients SET IsActive = 0 WHERE id = @id";

                            connection.Open();

                            MySqlCommand command = new MySqlCommand(updateQuery, connection);
                            command.Parameters.AddWithValue("@id", selectedRowId);

                            int rowsAffected = command.ExecuteNonQuery();

                            // The refresh and success message appear only if a row changed; an id
                            // that matches no row ends without any message.
                            if (rowsAffected > 0)
                            {
                                FillGrid();
                                MessageBox.Show("Le client a été supprimé avec succès.", "Suppression réussie", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Erreur lors de la suppression du client: " + ex.Message, "Erreur de suppression", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Veuillez sélectionner un client à supprimer.", "Sélection requise", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void SfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sfDataGrid.SelectedItem != null)
            {
                // Double-click publishes the selected id to ClientsSettings, loads the whole
                // client row into this window's fields, and opens the edit window.
                Clients.ClientsSettings.Id = Convert.ToInt32(((DataRowView)sfDataGrid.SelectedItem)["id"]);

                string connectionString = _configuration.GetConnectionString("LocalDb");
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    try
                    {
                        string query = "SELECT * FROM clients WHERE id = @id";

                        connection.Open();

                        MySqlCommand command = new MySqlCommand(query, connection);
                        command.Parameters.AddWithValue("@id", Clients.ClientsSettings.Id);

                        this.clientId = Clients.ClientsSettings.Id;

                        MySqlDataReader reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            this.clientName = reader["clientName"].ToString();
                            this.clientCode = reader["clientCode"].ToString();
                            // The code is also written to ClientsSettings so other screens reading
                            // the static settings get this client's code.
                            Clients.ClientsSettings.clientCode = this.clientCode;
                            this.clientWebsite = reader["clientWebsite"].ToString();
                            this.clientPhone = reader["clientPhone"].ToString();
                            this.clientPaymentType = reader["clientPaymentType"].ToString();
                            this.clientPaymentTerm = reader["clientPaymentTerm"].ToString();
                            this.clientAddressLine1 = reader["clientAddressLine1"].ToString();
                            this.clientAddressLine2 = reader["clientAddressLine2"].ToString();
                            this.clientEmail = reader["clientEmail"].ToString();
                            this.clientTransportType = reader["clientTransportType"].ToString();
                            this.clientDBA = reader["clientDBA"].ToString();
                            this.clientPrincipalName = reader["clientPrincipalName"].ToString();
                            this.clientPrincipalCellPhone = reader["clientPrincipalCellPhone"].ToString();
                            this.clientSecondContactName = reader["clientSecondContactName"].ToString();
                            this.clientSecondContactEmail = reader["clientSecondContactEmail"].ToString();
                            this.clientFaxPhone = reader["clientFaxPhone"].ToString();
                            this.clientOtherPhone = reader["clientOtherPhone"].ToString();
                            // Handled separately because Convert.ToInt64 throws on DBNull; a NULL
                            // NEQ stays null. A ten-digit NEQ does not fit in an int.
                            this.clientNEQ = reader["clientNEQ"] == DBNull.Value ? (long?)null : Convert.ToInt64(reader["clientNEQ"]);
                            this.clientPostalCode = reader["clientPostalCode"].ToString();
                            this.clientComments = reader["clientComments"].ToString();
                            this.clientCDL = reader["clientCDL"].ToString();
                            this.clientCNESST = reader["clientCNESST"].ToString();
                            // Convert.ToBoolean accepts the numeric IsActive value, where 0 is
                            // false and anything else is true, but throws on NULL, which the catch
                            // then reports.
                            this.isActive = Convert.ToBoolean(reader["IsActive"]);

                            // Only the id and code are passed to the edit window; the other fields
                            // read above are kept only in this window.
                            Frm_ClientsModify frm_ClientsModify = new Frm_ClientsModify(clientId, clientCode);
                            this.Hide();
                            frm_ClientsModify.ShowDialog();

                            // ShowDialog returns when the edit window closes, and this list window
                            // is then closed as well.
                            this.Close();
                            FillGrid();
                        }
                        else
                        {
                            // Shown when no client row has the selected id.
                            MessageBox.Show("Le client correspondant à l'ID sélectionné n'a pas de clientCode associé.", "Erreur de clientCode", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erreur lors de la récupération du clientCode : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsAdd frm_ClientsAdd = new Frm_ClientsAdd();
            this.Hide();
            // This window hides first so only the add form is visible, and the handler waits at
            // ShowDialog until that form closes.
            frm_ClientsAdd.ShowDialog();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_Dashboard frm_Dashboard = new Frm_Dashboard();
            // Hidden rather than closed, and the dashboard opens modally, so this handler waits
            // until the dashboard is closed.
            this.Hide();
            frm_Dashboard.ShowDialog();
        }
    }
}
