/*
 * Edits one row of the MySQL clients table in a WPF window and shows that client's active permit
 * contracts. The protected constructor builds the window, loads the configuration and fills the
 * transport, payment type and payment term lists. The public constructor then fills the fields for
 * ClientsSettings.Id, and the Loaded event fills the permit grid and the active count from the
 * clientCode copied at construction. Transport types travel as one string of names joined by ", ":
 * it is split to check the matching items on load and rebuilt from the checked items on save.
 * Every database call opens its own connection from the "LocalDb" string and reports errors in a
 * message box instead of throwing.
 */
using IxvaVia.Functions;
using IxvaVia.General;
using IxvaVia.General.Clients;
using static IxvaVia.General.NavChecker;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static IxvaVia.General.Clients.Clients;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_ClientsModify.xaml
    /// </summary>
    public partial class Frm_ClientsModify : Window
    {
        // Paramètres de l'utilisateur à modifier
        private int clientId = ClientsSettings.Id;
        /// <summary>
        /// These fields copy ClientsSettings once, when the window is built; later changes to
        /// ClientsSettings don't reach them. The queries below read ClientsSettings.Id directly
        /// instead of clientId, except the NEQ check.
        /// </summary>
        private string clientName = ClientsSettings.clientName;
        private string clientCode = ClientsSettings.clientCode;
        private string clientWebsite = ClientsSettings.clientWebsite;
        private string clientPhone = ClientsSettings.clientPhone;
        private string clientPaymentType = ClientsSettings.clientPaymentType;
        private string clientPaymentTerm = ClientsSettings.clientPaymentTerm;
        private string clientAddressLine1 = ClientsSettings.clientAddressLine1;
        private string clientAddressLine2 = ClientsSettings.clientAddressLine2;
        private string clientEmail = ClientsSettings.clientEmail;
        private string clientTransportType = ClientsSettings.clientTransportType;
        private string clientDBA = ClientsSettings.clientDBA;
        private string clientPrincipalName = ClientsSettings.clientPrincipalName;
        private string clientPrincipalCellPhone = ClientsSettings.clientPrincipalCellPhone;
        private string clientSecondContactName = ClientsSettings.clientSecondContactName;
        private string clientSecondContactEmail = ClientsSettings.clientSecondContactEmail;
        private string clientFaxPhone = ClientsSettings.clientFaxPhone;
        private string clientOtherPhone = ClientsSettings.clientOtherPhone;
        private int? clientNEQ = ClientsSettings.clientNEQ;
        private string clientPostalCode = ClientsSettings.clientPostalCode;
        private string clientComments = ClientsSettings.clientComments;
        private string clientCDL = ClientsSettings.clientCDL;
        private string clientCNESST = ClientsSettings.clientCNESST;
        private bool isActive = ClientsSettings.IsActive;

        /// <summary>
        /// Set once in the protected constructor from Fnc_Global.Configuration; each method reads
        /// the "LocalDb" connection string from it and opens a fresh connection per call, so no
        /// connection is held between calls.
        /// </summary>
        protected readonly IConfiguration _configuration;
        private readonly string[] selectedTransportTypes;
        private string contractNumber;
        private string contractClient;

        /// <summary>
        /// Field initializers and the chained constructor have already run when this body starts,
        /// so the lists are filled and clientCode holds the value ClientsSettings.clientCode had
        /// then; the chained call passes ClientsSettings.Id, which picks the checked transport
        /// types and becomes clientId.
        /// </summary>
        public Frm_ClientsModify(int clientId, string clientCode) : this(ClientsSettings.Id)
        {
            // Only this constructor subscribes, so a window built through the protected
            // constructor alone never loads the permit grid or the active count.
            Loaded += Frm_ClientsModify_Loaded;

            // After the lists, so that the stored payment type and term select their items.
            LoadClientData();
        }

        /// <summary>
        /// The part shared with Frm_ClientsAdd: the window and its three lists, with the transport
        /// types stored for the client of that id checked.
        /// </summary>
        protected Frm_ClientsModify(int transportTypesClientId)
        {
            // Must run before anything touches a named control, since the loads below fill them.
            InitializeComponent();

            // The configuration must be ready before the loads, because every query builds its
            // connection from the "LocalDb" connection string.
            Fnc_Global.InitializeConfiguration();
            _configuration = Fnc_Global.Configuration;
            // Set here so a window built only through this constructor gets it too; the Loaded
            // handler sets the same value again on the public path.
            btnUpdate.Content = AppUtils.ButtonModifyContent;
            // The client's own row, which the NEQ check leaves out; 0 when adding.
            clientId = transportTypesClientId;
            // Each loader catches its own errors and shows a message, so a failed list does not
            // stop the constructor; the window opens with that list unfilled.
            LoadTransportTypeCbx(transportTypesClientId);
            LoadPaymentTypeCbx();
            LoadPaymentTermCbx();
        }


        /// <summary>
        /// One entry of clients_typetransport: Name is the text stored and matched in
        /// clients.clientTransportType, and IsSelected is the checked flag read by the drop-down
        /// handler and by GetSelectedTransportTypes.
        /// </summary>
        public class TransportType
        {
            public string Name { get; set; }
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// Builds the full transport list, then marks the names stored for clientId. The stored
        /// value is one string such as "A, B", which splits into "A" and "B"; each checks the entry
        /// with exactly that name, case-sensitive. Stored names absent from clients_typetransport
        /// are ignored, and when no row has that id, as with 0, nothing is checked.
        /// </summary>
        private void LoadTransportTypeCbx(int clientId)
        {
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    string query = "SELECT typeTransportName FROM clients_typetransport ORDER BY typeTransportName ASC";
                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    MySqlDataReader dataReader = cmd.ExecuteReader();

                    List<TransportType> transportTypes = new List<TransportType>();

                    while (dataReader.Read())
                    {
                        transportTypes.Add(new TransportType
                        {
                            Name = dataReader["typeTransportName"].ToString(),
                            IsSelected = false
                        });
                    }
                    // The first reader has to be closed before the second command runs, because
                    // the connection allows only one open reader at a time.
                    dataReader.Close();

                    // Récupère les types de transport sélectionnés dans la base de données
                    string query2 = "SELECT clientTransportType FROM clients WHERE id = @id";

                    MySqlCommand cmd2 = new MySqlCommand(query2, connection);
                    cmd2.Parameters.AddWithValue("@id", clientId);
                    dataReader = cmd2.ExecuteReader();
                    if (dataReader.Read())
                    {
                        string selectedTypes = dataReader["clientTransportType"].ToString();

                        // Supprimer les espaces superflus autour des noms
                        if (!string.IsNullOrEmpty(selectedTypes))
                        {
                            // RemoveEmptyEntries drops the empty pieces that doubled separators
                            // leave; the Trim below strips stray spaces, so " A, B " still matches
                            // "A" and "B".
                            string[] selectedTypesArray = selectedTypes.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                            for (int i = 0; i < selectedTypesArray.Length; i++)
                            {
                                string selectedType = selectedTypesArray[i];
                                var matchingType = transportTypes.FirstOrDefault(t => t.Name == selectedType.Trim());

                                if (matchingType != null)
                                {
                                    matchingType.IsSelected = true;
                                }
                            }
                        }
                    }

                    dataReader.Close();

                    // Assigned only after both reads succeed; if either query throws, the combo
                    // keeps whatever items source it had.
                    clientTypeTransportCbx.ItemsSource = transportTypes;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du transport : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Rebuilds the summary text from the checked items each time the drop-down closes; with A
        /// and C checked it reads "Élément(s) sélectionné(s) : A, C", and with none checked the
        /// label ends after the colon.
        /// </summary>
        private void clientTypeTransportCbx_DropDownClosed(object sender, EventArgs e)
        {
            var selectedItems = new List<string>();
            // Any sender that is not a ComboBox leaves the list empty, so the summary still
            // updates, just without names.
            if (sender is ComboBox comboBox)
            {
                foreach (var item in comboBox.Items)
                {
                    if (item is TransportType selectedItem && selectedItem.IsSelected)
                    {
                        selectedItems.Add(selectedItem.Name);
                    }
                }
            }
            selectedTransportTypesTextBox.Text = $"Élément(s) sélectionné(s) : {string.Join(", ", selectedItems)}";
        }

        // Charger les types de paiements
        private void LoadPaymentTypeCbx()
        {
            // Fills the payment type combo with plain strings; the using block closes the
            // connection on every exit, including after the catch.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT paymentType FROM clients_paymentType ORDER BY paymentType ASC";
                    connection.Open();
                    MySqlDataReader dataReader = new MySqlCommand(query, connection).ExecuteReader();

                    // Nettoyer ComboBox avant d'ajouter des items
                    clientPaymentTypeCbx.Items.Clear();

                    // Recuperer les donnees de la database
                    while (dataReader.Read())
                    {
                        clientPaymentTypeCbx.Items.Add(dataReader["paymentType"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du type de paiement : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // Charger les termes de paiements
        private void LoadPaymentTermCbx()
        {
            // Same pattern for payment terms into clientTermCbx; the finally closes the connection
            // before the using block disposes it.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT paymentTerm FROM clients_paymentTerm ORDER BY paymentTerm ASC";
                    connection.Open();
                    MySqlDataReader dataReader = new MySqlCommand(query, connection).ExecuteReader();

                    // Nettoyer ComboBox avant d'ajouter des items
                    clientTermCbx.Items.Clear();

                    // Recuperer les donnees de la database
                    while (dataReader.Read())
                    {
                        clientTermCbx.Items.Add(dataReader["paymentTerm"].ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du terme de paiement : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // Charger les infos du client sélectionné
        private void LoadClientData()
        {
            // Reads the row for ClientsSettings.Id, not the clientId field, and copies each column
            // into its control. A NULL column arrives as DBNull, whose ToString is an empty
            // string, so that control is blanked. If no row matches, Read returns false and every
            // control keeps its current text.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    string query = "SELECT * FROM clients WHERE id = @id";
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.Parameters.AddWithValue("@id", ClientsSettings.Id);
                    MySqlDataReader dataReader = cmd.ExecuteReader();

                    if (dataReader.Read())
                    {
                        clientNameTxtBx.Text = dataReader["clientName"].ToString();
                        clientDBATxtBx.Text = dataReader["clientDBA"].ToString();
                        clientPrincipalNameTxtBx.Text = dataReader["clientPrincipalName"].ToString();
                        clientPrincipalCellPhoneTxtBx.Text = dataReader["clientPrincipalCellPhone"].ToString();
                        clientSecondContactNameTxtBx.Text = dataReader["clientSecondContactName"].ToString();
                        clientSecondContactEmailTxtBx.Text = dataReader["clientSecondContactEmail"].ToString();
                        clientFaxPhoneTxtBx.Text = dataReader["clientFaxPhone"].ToString();
                        clientOtherPhoneTxtBx.Text = dataReader["clientOtherPhone"].ToString();
                        clientPostalCodeTxtBx.Text = dataReader["clientPostalCode"].ToString();
                        // The NEQ is shown as text; both the duplicate check and the save send
                        // this box's string as it stands.
                        clientNEQTxtBx.Text = dataReader["clientNEQ"].ToString();
                        clientCodeTxtBx.Text = dataReader["clientCode"].ToString();
                        clientWebsiteTxtBx.Text = dataReader["clientWebsite"].ToString();
                        clientPhoneTxtBx.Text = dataReader["clientPhone"].ToString();
                        // Setting Text on the two payment combos is how the stored type and term
                        // are chosen among the items loaded by the constructor.
                        clientPaymentTypeCbx.Text = dataReader["clientPaymentType"].ToString();
                        clientTermCbx.Text = dataReader["clientPaymentTerm"].ToString();
                        clientAddressLine1TxtBx.Text = dataReader["clientAddressLine1"].ToString();
                        clientAddressLine2TxtBx.Text = dataReader["clientAddressLine2"].ToString();
                        clientEmailTxtBx.Text = dataReader["clientEmail"].ToString();
                        // The transport combo gets the raw stored string as its Text; the value
                        // saved comes from the checked items through GetSelectedTransportTypes,
                        // not from this Text.
                        clientTypeTransportCbx.Text = dataReader["clientTransportType"].ToString();
                        clientCommentsTxtBx.Text = dataReader["clientComments"].ToString();
                        clientCDLTxtBx.Text = dataReader["clientCDL"].ToString();
                        clientCNESSTTxtBx.Text = dataReader["clientCNESST"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des données du client : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        // Fonction pour obtenir les types de transport sélectionnés
        private string GetSelectedTransportTypes()
        {
            // Joins the checked names with ", ", the separator LoadTransportTypeCbx splits on, so
            // a saved value reloads with the same items checked as long as those names still exist
            // in clients_typetransport; nothing checked gives an empty string.
            var selectedItems = new List<string>();

            // Vérifie si des items sont sélectionnés dans clientTypeTransportCbx
            foreach (var item in clientTypeTransportCbx.Items)
            {
                if (item is TransportType selectedItem && selectedItem.IsSelected)
                {
                    selectedItems.Add(selectedItem.Name);
                }
            }
            return string.Join(", ", selectedItems);
        }

        /// <summary>
        /// One parameter per clients column, taken from the controls at click time; Frm_ClientsAdd
        /// inserts with the same ones.
        /// </summary>
        protected void AddClientParameters(MySqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@clientName", clientNameTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientCode", clientCodeTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientWebsite", clientWebsiteTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientPhone", clientPhoneTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientPaymentType", clientPaymentTypeCbx.Text);
            cmd.Parameters.AddWithValue("@clientPaymentTerm", clientTermCbx.Text);
            cmd.Parameters.AddWithValue("@clientAddressLine1", clientAddressLine1TxtBx.Text);
            cmd.Parameters.AddWithValue("@clientAddressLine2", clientAddressLine2TxtBx.Text);
            cmd.Parameters.AddWithValue("@clientEmail", clientEmailTxtBx.Text);
            // The transport value is rebuilt from the checked items at click time, so what is
            // stored is exactly the checked set, in list order.
            string selectedTypes = GetSelectedTransportTypes();
            cmd.Parameters.AddWithValue("@clientTransportType", selectedTypes);
            cmd.Parameters.AddWithValue("@clientDBA", clientDBATxtBx.Text);
            cmd.Parameters.AddWithValue("@clientPrincipalName", clientPrincipalNameTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientPrincipalCellPhone", clientPrincipalCellPhoneTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientSecondContactName", clientSecondContactNameTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientSecondContactEmail", clientSecondContactEmailTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientFaxPhone", clientFaxPhoneTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientOtherPhone", clientOtherPhoneTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientPostalCode", clientPostalCodeTxtBx.Text);
            // No conversion happens here: the NEQ is sent as the text box string, and an empty box
            // sends an empty string.
            cmd.Parameters.AddWithValue("@clientNEQ", clientNEQTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientComments", clientCommentsTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientCDL", clientCDLTxtBx.Text);
            cmd.Parameters.AddWithValue("@clientCNESST", clientCNESSTTxtBx.Text);
        }

        // Mise a jour des informations du client
        protected virtual void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Virtual so a derived window can replace the save; this version writes every value
            // from AddClientParameters to the row whose id is ClientsSettings.Id.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    string updateQuery = @"
            UPDATE clients 
            SET 
                clientName = @clientName,
                clientCode = @clientCode,
                clientWebsite = @clientWebsite,
                clientPhone = @clientPhone,
                clientPaymentType = @clientPaymentType,
                clientPaymentTerm = @clientPaymentTerm,
                clientAddressLine1 = @clientAddressLine1,
                clientAddressLine2 = @clientAddressLine2,
                clientEmail = @clientEmail,
                clientTransportType = @clientTransportType,
                clientDBA = @clientDBA,
                clientPrincipalName = @clientPrincipalName,
                clientPrincipalCellPhone = @clientPrincipalCellPhone,
                clientSecondContactName = @clientSecondContactName,
                clientSecondContactEmail = @clientSecondContactEmail,
                clientFaxPhone = @clientFaxPhone,
                clientOtherPhone = @clientOtherPhone,
                clientPostalCode = @clientPostalCode,
                clientNEQ = @clientNEQ,
                clientComments = @clientComments,
                clientCDL = @clientCDL,
                clientCNESST = @clientCNESST
            WHERE 
                id = @_clientId";

                    MySqlCommand cmd = new MySqlCommand(updateQuery, connection);
                    AddClientParameters(cmd);
                    // The key is read from ClientsSettings at click time, so a change to
                    // ClientsSettings.Id while the window is open changes which row is written.
                    cmd.Parameters.AddWithValue("@_clientId", ClientsSettings.Id);

                    // ExecuteNonQuery returns the row count the server reports; 0, for example
                    // when no row has that id, takes the failure message below and leaves this
                    // window open.
                    int result = cmd.ExecuteNonQuery();
                    if (result > 0)
                    {
                        MessageBox.Show("Client mis à jour avec succès.", "Mise à jour réussie", MessageBoxButton.OK, MessageBoxImage.Information);

                        // The list window is built before this one closes and shown after; Show
                        // returns at once, so the handler finishes with only the list window on
                        // screen.
                        var frmClientsLists = new Frm_ClientsLists();
                        this.Close();
                        frmClientsLists.Show();
                    }
                    else
                    {
                        MessageBox.Show("La mise à jour du client a échoué.", "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la mise à jour du client : " + ex.Message, "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


        /// <summary>
        /// Cancel writes nothing. Unlike the save path, this window is only hidden, and ShowDialog
        /// blocks here until the list window closes, so this window stays alive behind it.
        /// </summary>
        protected virtual void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var frmClientsLists = new Frm_ClientsLists();
            this.Hide();
            frmClientsLists.ShowDialog();
        }

        // Cree une nouvelle classe pour representer les contrats
        public class Contract
        {
            /// <summary>
            /// One row of permits_contract as the grid shows it; LoadClientPermits fills every
            /// property, and the double-click handler uses Id to look the row up again.
            /// </summary>
            public int Id { get; set; }
            public string ContractClient { get; set; }
            public string ContractClientName { get; set; }
            public string ContractState { get; set; }
            public string ContractType { get; set; }
            public string ContractNumber { get; set; }
            public string ContractTime { get; set; }
            public DateTime ContractDateFrom { get; set; }
            public DateTime ContractDateTo { get; set; }
            public bool ContractRenew { get; set; }
            public bool IsActive { get; set; }
        }

        // Charge les permis du client correspondant au clientCode
        private void LoadClientPermits(string clientCode)
        {
            // Fills sfDataGrid with the active contracts whose contractClient equals clientCode,
            // then shows how many are active. Each column is read with a typed getter, so a NULL
            // in any of them throws, the message box appears, and neither the grid nor the count
            // is set.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(@"SELECT 
                            id, 
                            contractClient, 
                            contractClientName, 
                            contractState, 
                            contractType, 
                            contractNumber, 
                            contractTime, 
                            contractDateFrom, 
                            contractDateTo, 
                            contractRenew, 
                            IsActive 
                           FROM permits_contract 
                           WHERE contractClient = @clientCode AND IsActive = 1", connection);

                    cmd.Parameters.AddWithValue("@clientCode", clientCode);

                    MySqlDataReader dataReader = cmd.ExecuteReader();
                    List<Contract> permitsList = new List<Contract>();

                    while (dataReader.Read())
                    {
                        permitsList.Add(new Contract
                        {
                            Id = dataReader.GetInt32("id"),
                            ContractClient = dataReader.GetString("contractClient"),
                            ContractClientName = dataReader.GetString("contractClientName"),
                            ContractState = dataReader.GetString("contractState"),
                            ContractType = dataReader.GetString("contractType"),
                            ContractNumber = dataReader.GetString("contractNumber"),
                            ContractTime = dataReader.GetString("contractTime"),
                            ContractDateFrom = dataReader.GetDateTime("contractDateFrom"),
                            ContractDateTo = dataReader.GetDateTime("contractDateTo"),
                            ContractRenew = dataReader.GetBoolean("contractRenew"),
                            IsActive = dataReader.GetBoolean("IsActive")
                        });
                    }

                    // With no matching contract the grid gets an empty list, so rows from an
                    // earlier load do not remain.
                    sfDataGrid.ItemsSource = permitsList;

                    // Compter les contrats actifs et afficher le résultat dans le TextBox
                    int activeContractCount = CountActiveContracts(clientCode);
                    clientNbActiveContract.Text = $"Nombre de contrat Actif : {activeContractCount}";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération des permis : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }


        // Fonction pour compter les contrats actifs du client
        private int CountActiveContracts(string clientCode)
        {
            // Returns the COUNT(*) of active contracts for clientCode; on failure it shows a
            // message and returns 0, so 0 can also mean the count could not be read.
            int activeCount = 0;
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(@"SELECT COUNT(*) FROM permits_contract 
                           WHERE contractClient = @clientCode AND IsActive = 1", connection);
                    cmd.Parameters.AddWithValue("@clientCode", clientCode);

                    // MySQL returns COUNT(*) as a 64-bit integer; Convert.ToInt32 narrows it to
                    // the int this method returns.
                    activeCount = Convert.ToInt32(cmd.ExecuteScalar()); // Compte les contrats actifs
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors du comptage des contrats actifs : " + ex.Message, "Erreur de comptage", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
            return activeCount;
        }

        // Charger les permis liés au client lorsque la page se charge
        private void Frm_ClientsModify_Loaded(object sender, RoutedEventArgs e)
        {
            // clientCode is the field copied from ClientsSettings when the window was built, not
            // the code box's text, so editing the code box does not change which permits appear.
            LoadClientPermits(clientCode);

            // Bouton content
            btnUpdate.Content = AppUtils.ButtonModifyContent;
        }

        // Recherche le ContractNumber en fonction du ClientId et ouvre la page des modifications des permis
        private void sfDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens when no row is selected or when the selected item is not a Contract.
            if (sfDataGrid.SelectedItem != null)
            {
                var selectedPermit = sfDataGrid.SelectedItem as Contract; // Assurer que l'élément est du type attendu
                if (selectedPermit != null)
                {
                    using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
                    {
                        try
                        {
                            connection.Open();
                            // The row is read again by id, so the number and client passed on come
                            // from the database rather than the grid copy; if the row is gone,
                            // Read is false and the error message shows.
                            MySqlCommand cmd = new MySqlCommand("SELECT contractNumber, contractClient FROM permits_contract WHERE id = @id", connection);
                            cmd.Parameters.AddWithValue("@id", selectedPermit.Id);

                            MySqlDataReader dataReader = cmd.ExecuteReader();

                            if (dataReader.Read())
                            {
                                string contractNumber = dataReader["contractNumber"].ToString();
                                string contractClient = dataReader["contractClient"].ToString();

                                Frm_PermitsModify frm_PermitsModify = new Frm_PermitsModify(contractNumber, contractClient);
                                // Set after the permits window is built and before it is shown.
                                NavigationPermits.NavFromClients = true;
                                // This window is closed rather than hidden, so nothing reopens it
                                // after the permits dialog; ShowDialog blocks until that dialog
                                // closes.
                                this.Close();
                                frm_PermitsModify.ShowDialog();

                            }
                            else
                            {
                                MessageBox.Show("Le client correspondant à l'ID sélectionné n'a pas de contractNumber associé.", "Erreur de contractNumber", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Erreur lors de la récupération du contractNumber : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        // Recherche le clientCode en fonction du ClientId et ouvre la page des modifications des véhicules
        private void btnVehicleList_Click(object sender, RoutedEventArgs e)
        {
            // Looks the code up by ClientsSettings.Id rather than using the field or the text box,
            // so the vehicles window gets the stored code, not an unsaved edit.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT clientCode FROM clients WHERE id = @id", connection);
                    cmd.Parameters.AddWithValue("@id", ClientsSettings.Id);

                    object result = cmd.ExecuteScalar();
                    // ExecuteScalar gives null only when no row has that id; a NULL clientCode
                    // comes back as DBNull, passes this test and becomes an empty string.
                    if (result != null)
                    {
                        string clientCode = result.ToString();

                        Frm_ClientsVehicles frm_ClientsVehicles = new Frm_ClientsVehicles(clientCode);
                        this.Hide();
                        frm_ClientsVehicles.ShowDialog();
                        // Runs after the vehicles dialog closes. It replaces any unsaved edits in
                        // the fields with the stored values, and shows this window again.
                        LoadClientData();
                        this.Show();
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

        // Vérifie si le numero NEQ du client existe déja
        private void clientNEQTxtBx_LostFocus(object sender, RoutedEventArgs e)
        {
            // Flags neqLayout when another client already holds the typed NEQ. Editing client 3
            // and typing client 7's NEQ finds client 7's row and sets HasError; typing client 3's
            // own NEQ matches only id 3, which id <> 3 excludes, so HasError is cleared.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand("SELECT clientNEQ FROM clients WHERE clientNEQ = @neq AND id <> @id", connection);
                    cmd.Parameters.AddWithValue("@neq", clientNEQTxtBx.Text);
                    // Passing the field keeps the check on the id given to the constructor, even
                    // if ClientsSettings.Id changes afterwards.
                    cmd.Parameters.AddWithValue("@id", clientId);

                    object result = cmd.ExecuteScalar();
                    // The WHERE clause never matches NULL, so any non-null result means another
                    // client's row with that NEQ exists.
                    if (result != null)
                    {
                        neqLayout.HasError = true;
                    }
                    else
                    {
                        neqLayout.HasError = false;
                    }
                }
                catch (Exception ex)
                {
                    // On a query error HasError keeps its previous value, so an earlier duplicate
                    // mark stays shown.
                    MessageBox.Show("Erreur lors de la récupération du numéro NEQ : " + ex.Message, "Erreur de récupération", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
}
