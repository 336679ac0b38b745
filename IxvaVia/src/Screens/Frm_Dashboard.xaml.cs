using System;
using System.Windows;
using MySql.Data.MySqlClient; // Import MySQL library
using Microsoft.Extensions.Configuration; // Import Configuration library
using IxvaVia.Functions;
using OfficeOpenXml;

using System.IO;
using System.Data;

namespace IxvaVia.Screens
{
    public partial class Frm_Dashboard : Window
    {
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Main menu. The three grids share one cell and are switched by visibility, with one panel
        /// shown at a time.
        /// </summary>
        public Frm_Dashboard()
        {
            InitializeComponent();
            // Closing the dashboard goes through AppUtils.CloseApplication. Navigation below uses
            // Hide, which does not raise Closing.
            this.Closing += Frm_Dashboard_Closing;

            // Must run before _configuration is read, because GenerateExcel takes its connection
            // string from it.
            Fnc_Global.InitializeConfiguration();
            _configuration = Fnc_Global.Configuration;

            SPdashPrincipal.Visibility = Visibility.Visible;
            // Copies the panels' XAML value (Collapsed), so both return buttons start collapsed
            // until their panel is opened.
            btnReturnClients.Visibility = SPdashClients.Visibility;
            btnReturnPermits.Visibility = SPdashPermits.Visibility;
        }
        private void Frm_Dashboard_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            General.AppUtils.CloseApplication(this);

        }
        #region agenda Clients
        private void dash_btnCalendar_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsCalendar frmAppSchedule = new Frm_ClientsCalendar();
            this.Hide();
            frmAppSchedule.Show();

        }

        private void btnReturnClients_Click(object sender, RoutedEventArgs e)
        {
            SPdashClients.Visibility = Visibility.Collapsed;
            SPdashPrincipal.Visibility = Visibility.Visible;
            // Set to Hidden rather than Collapsed. dash_btnClients_Click makes it visible again on
            // the next entry.
            btnReturnClients.Visibility = Visibility.Hidden;
        }
        #endregion Agenda
        #region Clients
        // bouton du dashboard Gestion des clients
        private void dash_btnClients_Click(object sender, RoutedEventArgs e)
        {
            SPdashPrincipal.Visibility = Visibility.Collapsed;
            SPdashClients.Visibility = Visibility.Visible;
            btnReturnClients.Visibility = SPdashClients.Visibility;
        }
        
        // bouton du dashboard Liste des clients du dashboard Gestion des clients
        private void dashClients_btnList_Click(object sender, RoutedEventArgs e)
        {
            Frm_ClientsLists clientList = new Frm_ClientsLists();
            this.Hide();
            clientList.Show();

        }
        #endregion
        #region Deconnexion
        private void btnDeconnexion_Click(object sender, RoutedEventArgs e)
        {
            Frm_LoginScreen frmLogin = new Frm_LoginScreen();
            this.Hide();
            frmLogin.Show();
        }
        
        #endregion
        #region Permits
        // bouton du dashboard Liste des permis du dashboard Gestion des permis
        private void dashPermits_lists_Click(object sender, RoutedEventArgs e)
        {
            Frm_PermitsLists frmPermitsList = new Frm_PermitsLists();
            this.Hide();
            frmPermitsList.Show();

        }
        
        // bouton du dashboard Gestion des permis
        private void dash_btnPermits_Click(object sender, RoutedEventArgs e)
        {
            SPdashPrincipal.Visibility = Visibility.Collapsed;
            SPdashPermits.Visibility = Visibility.Visible;
            btnReturnPermits.Visibility = SPdashPermits.Visibility;
        }
        // bouton du dashboard retour depuis Gestion des permis to principal dashboard
        private void btnReturnPermits_Click(object sender, RoutedEventArgs e)
        {
            SPdashPermits.Visibility = Visibility.Collapsed;
            SPdashPrincipal.Visibility = Visibility.Visible;
            btnReturnPermits.Visibility = Visibility.Hidden;
        }
        #endregion Permits
        #region Config
        // bouton du dashboard Connfiguration

        private void dash_config_Click(object sender, RoutedEventArgs e)
        {
            Frm_AppConfiguration configWindow = new Frm_AppConfiguration();

            this.Hide();
            // ShowDialog blocks this handler until the configuration window closes.
            configWindow.ShowDialog();
        }
        #endregion
        #region permitsContracts
        private void dashPermits_GenerateExcel_Click(object sender, RoutedEventArgs e)
        {
            // A database or file error, such as a missing F: drive, is shown instead of ending
            // the application.
            try
            {
                GenerateExcel();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de la génération du fichier Excel : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #region Excel
        /// <summary>
        /// Exports renewable contracts whose end date has not passed into a new workbook. NOW()
        /// uses the MySQL server's clock including the time of day. If contractDateTo holds only a
        /// date, a contract ending today compares as midnight and is already left out.
        /// </summary>
        private void GenerateExcel()
        {
            // Connection string to the database
            string connectionString = _configuration.GetConnectionString("LocalDb");

            // Query to fetch data from the 'permits_contract' table
            var query = "SELECT * FROM permits_contract WHERE contractRenew = 1 AND contractDateTo >= NOW()";
            DataTable dataTable = new DataTable();

            // Fetch data from the database
            using (var connection = new MySqlConnection(connectionString))
            {
                using (var command = new MySqlCommand(query, connection))
                {
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        // All matching rows are loaded into memory before the sheet is built. Each
                        // column name read below must exist in permits_contract, or the row
                        // indexer throws.
                        dataTable.Load(reader);
                    }
                }
            }

            // Create an Excel package
            using (var package = new ExcelPackage())
            {
                // Add a worksheet to the Excel package
                var worksheet = package.Workbook.Worksheets.Add("Contracts");

                // Set the header row
                worksheet.Cells[1, 1].Value = "ID";
                // Row 1 holds the headers. Data starts at row 2 in the same column order.
                worksheet.Cells[1, 2].Value = "Contract Client";
                worksheet.Cells[1, 3].Value = "Client Name";
                worksheet.Cells[1, 4].Value = "State";
                worksheet.Cells[1, 5].Value = "Type";
                worksheet.Cells[1, 6].Value = "Number";
                worksheet.Cells[1, 7].Value = "Time";
                worksheet.Cells[1, 8].Value = "Date From";
                worksheet.Cells[1, 9].Value = "Date To";
                worksheet.Cells[1, 10].Value = "Renew";
                worksheet.Cells[1, 11].Value = "Active";

                // Fill in the data rows
                int row = 2;
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    worksheet.Cells[row, 1].Value = dataRow["id"];
                    worksheet.Cells[row, 2].Value = dataRow["contractClient"];
                    worksheet.Cells[row, 3].Value = dataRow["contractClientName"];
                    worksheet.Cells[row, 4].Value = dataRow["contractState"];
                    worksheet.Cells[row, 5].Value = dataRow["contractType"];
                    worksheet.Cells[row, 6].Value = dataRow["contractNumber"];
                    worksheet.Cells[row, 7].Value = dataRow["contractTime"];

                    // Formater les dates contractDateFrom et contractDateTo
                    worksheet.Cells[row, 8].Value = Convert.ToDateTime(dataRow["contractDateFrom"]).ToString("yyyy-MM-dd");
                    worksheet.Cells[row, 9].Value = Convert.ToDateTime(dataRow["contractDateTo"]).ToString("yyyy-MM-dd");

                    worksheet.Cells[row, 10].Value = dataRow["contractRenew"];
                    worksheet.Cells[row, 11].Value = dataRow["IsActive"];
                    row++;
                }

                // Save the Excel file
                string directoryPath = @"F:\CylaLio\ExcelGenerate";
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(directoryPath); // Ensure the directory exists

                // A new GUID per export means files are never overwritten and pile up in the
                // folder.
                var fileName = $"contracts_{Guid.NewGuid()}.xlsx"; // Unique filename
                string filePath = Path.Combine(directoryPath, fileName);

                // Write the Excel file to the defined path
                File.WriteAllBytes(filePath, package.GetAsByteArray());

                // Ask the user if they want to open the file
                MessageBoxResult result = MessageBox.Show(
                    $"Fichier Excel généré à l'emplacement suivant : {filePath}\n\nVoulez-vous l'ouvrir maintenant?",
                    "Ouvrir Fichier Excel",
                    MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    // UseShellExecute opens the .xlsx with the program associated with that
                    // extension instead of starting it as an executable.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                }
            }
        }



        #endregion
        private void dashPermitsTemp_lists_Click(object sender, RoutedEventArgs e)
        {
            Frm_PermitsTempLists tempPermits = new Frm_PermitsTempLists();

            this.Hide();
            tempPermits.Show();
        }
    }
}
