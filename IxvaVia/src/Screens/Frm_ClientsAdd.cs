/*
 * Reuses the client editor Frm_ClientsModify to create a client. The constructor passes id 0 and
 * hides the parts that only apply to a saved client. The save button inserts a new row instead of
 * updating one. Both save and cancel end on a fresh clients list, and this window closes.
 */
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Adds a client with the fields and lists of Frm_ClientsModify, without its contracts grid
    /// and vehicle button.
    /// </summary>
    public class Frm_ClientsAdd : Frm_ClientsModify
    {
        // No clients row has id 0, so no transport type starts checked.
        public Frm_ClientsAdd() : base(0)
        {
            Title = "Ajouter un client";
            // A client that has not been saved yet has no contracts, so the contract count, the
            // active contract panel and the contracts grid are hidden.
            SPClientNbActiveContract.Visibility = Visibility.Collapsed;
            SPClientActiveContract.Visibility = Visibility.Collapsed;
            sfDataGrid.Visibility = Visibility.Collapsed;
        }

        // Ajout du client
        protected override void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The client's vehicles and permits are keyed by its name and code.
            if (string.IsNullOrWhiteSpace(clientNameTxtBx.Text) || string.IsNullOrWhiteSpace(clientCodeTxtBx.Text))
            {
                MessageBox.Show("Veuillez remplir le nom et le code du client.", "Champs requis", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The connection string is the LocalDb entry of the inherited _configuration. The
            // using block closes the connection whether the insert succeeds, affects no row or
            // throws.
            using (MySqlConnection connection = new MySqlConnection(_configuration.GetConnectionString("LocalDb")))
            {
                try
                {
                    connection.Open();
                    // The column list and the VALUES list must stay in the same order. IsActive is
                    // the literal 1, so every added client starts active, and id is left to the
                    // table.
                    string insertQuery = @"
            INSERT INTO clients (clientName, clientCode, clientWebsite, clientPhone, clientPaymentType, clientPaymentTerm,
                clientAddressLine1, clientAddressLine2, clientEmail, clientTransportType, clientDBA, clientPrincipalName,
                clientPrincipalCellPhone, clientSecondContactName, clientSecondContactEmail, clientFaxPhone, clientOtherPhone,
                clientPostalCode, clientNEQ, clientComments, clientCDL, clientCNESST, IsActive)
            VALUES (@clientName, @clientCode, @clientWebsite, @clientPhone, @clientPaymentType, @clientPaymentTerm,
                @clientAddressLine1, @clientAddressLine2, @clientEmail, @clientTransportType, @clientDBA, @clientPrincipalName,
                @clientPrincipalCellPhone, @clientSecondContactName, @clientSecondContactEmail, @clientFaxPhone, @clientOtherPhone,
                @clientPostalCode, @clientNEQ, @clientComments, @clientCDL, @clientCNESST, 1)";

                    MySqlCommand cmd = new MySqlCommand(insertQuery, connection);
                    // Each @ name in the query has to get its value from AddClientParameters, the
                    // same filler the modify screen uses.
                    AddClientParameters(cmd);

                    // ExecuteNonQuery returns the number of affected rows, which is 1 for this
                    // single-row insert. A result of 0 is reported as a failed add, and the window
                    // stays open with its entries.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        MessageBox.Show("Client ajouté avec succès.", "Ajout réussi", MessageBoxButton.OK, MessageBoxImage.Information);
                        ReturnToClientsLists();
                    }
                    else
                    {
                        MessageBox.Show("L'ajout du client a échoué.", "Erreur d'ajout", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    // An error from opening the connection or from the insert is shown, and the
                    // window stays open so the user can correct the entries and retry.
                    MessageBox.Show("Erreur lors de l'ajout du client : " + ex.Message, "Erreur d'ajout", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        protected override void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing and goes straight back to the list.
            ReturnToClientsLists();
        }

        private void ReturnToClientsLists()
        {
            // The list is built before this window closes and is shown non-modally, so the handler
            // returns at once.
            var frmClientsLists = new Frm_ClientsLists();
            this.Close();
            frmClientsLists.Show();
        }
    }
}
