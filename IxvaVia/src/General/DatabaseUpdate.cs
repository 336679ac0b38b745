/*
 * Runs the local schema upgrade when a flag in the external database asks for it, then clears that
 * flag and records the running version there. ApplyDatabaseUpdates is the entry point:
 * IsUpdateRequired reads the flag, the per-table helpers run in a fixed order against the local
 * connection, and UpdatedFinished writes back only if every helper returned without throwing. Both
 * external queries target the single clients row selected by a fixed client name.
 */
using System;
using MySql.Data.MySqlClient;
using IxvaVia.Functions;
using System.Windows;
using Microsoft.Extensions.Configuration;
using IxvaVia.Functions.Database;

namespace IxvaVia.General
{
    public class DatabaseUpdate
    {
        private readonly IConfiguration _configuration;
        private readonly string versionNumber;
        private readonly string _localConnectionString;
        private readonly string _externalConnectionString;
        public DatabaseUpdate(string localConnectionString, string externalConnectionString)
        {
            _localConnectionString = localConnectionString;
            _externalConnectionString = externalConnectionString;
            // Version is copied once here, so Fnc_Global.GetAssemblyVersion must be called before
            // construction; otherwise versionNumber stays null for UpdatedFinished.
            versionNumber = Fnc_Global.Version;
        }

        public void ApplyDatabaseUpdates()
        {
            if (IsUpdateRequired())
            {
                try
                {
                    Fnc_Database_tables fnc_Database_Tables = new Fnc_Database_tables(_localConnectionString);
                    Fnc_Database_Users fnc_Database_Users = new Fnc_Database_Users(_localConnectionString);
                    Fnc_Database_Clients fnc_Database_Clients = new Fnc_Database_Clients(_localConnectionString);
                    Fnc_Database_ClientsPaymentterm fnc_Database_ClientsPaymentterm = new Fnc_Database_ClientsPaymentterm(_localConnectionString);
                    Fnc_Database_ClientsPaymentType fnc_Database_ClientsPaymentType = new Fnc_Database_ClientsPaymentType(_localConnectionString);
                    Fnc_Database_ClientsTypeTransport fnc_Database_ClientsTypeTransport = new Fnc_Database_ClientsTypeTransport(_localConnectionString);
                    Fnc_Database_ClientsVehicles fnc_Database_ClientsVehicles = new Fnc_Database_ClientsVehicles(_localConnectionString);
                    Fnc_Database_ClientsVehiclesConfig fnc_Database_ClientsVehiclesConfig = new Fnc_Database_ClientsVehiclesConfig(_localConnectionString);
                    Fnc_Database_PermitsContract fnc_Database_PermitsContract = new Fnc_Database_PermitsContract(_localConnectionString);
                    Fnc_Database_PermitsTempContract fnc_Database_PermitsTempContract = new Fnc_Database_PermitsTempContract(_localConnectionString);
                    Fnc_Database_PermitsContractDocuments fnc_Database_PermitsContractDocuments = new Fnc_Database_PermitsContractDocuments(_localConnectionString);
                    Fnc_Database_PermitsState fnc_Database_PermitsState = new Fnc_Database_PermitsState(_localConnectionString);

                    // The table step runs first. The column helpers issue SHOW COLUMNS and ALTER
                    // TABLE against tables they never create, so those tables must exist before
                    // their calls.
                    fnc_Database_Tables.CheckAndCreateTables();
                    fnc_Database_Users.CheckDatabaseUpdateRequired();
                    fnc_Database_Clients.CheckDatabaseUpdateRequired();
                    fnc_Database_ClientsPaymentterm.CheckDatabaseUpdateRequired();
                    fnc_Database_ClientsPaymentType.CheckDatabaseUpdateRequired();
                    fnc_Database_ClientsTypeTransport.CheckDatabaseUpdateRequired();
                    fnc_Database_ClientsVehicles.CheckDatabaseUpdateRequired();
                    fnc_Database_ClientsVehiclesConfig.CheckDatabaseUpdateRequired();
                    fnc_Database_PermitsContract.CheckDatabaseUpdateRequired();
                    fnc_Database_PermitsTempContract.CheckDatabaseUpdateRequired();
                    fnc_Database_PermitsContractDocuments.CheckDatabaseUpdateRequired();
                    fnc_Database_PermitsState.CheckDatabaseUpdateRequired();

                    // Reached only when every step above returned normally. After any exception
                    // the flag is not cleared, so the whole sequence runs again on the next call,
                    // and the column helpers skip columns that already exist.
                    UpdatedFinished();
                }
                catch (Exception ex)
                {
                    // The message box is the only report; the exception is not rethrown, so the
                    // caller cannot tell that the update stopped.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void UpdatedFinished()
        {
            using (MySqlConnection externalConnection = new MySqlConnection(_externalConnectionString))
            {
                try
                {
                    externalConnection.Open();

                    // The two UPDATEs run as separate statements without a transaction, so the
                    // flag can be cleared even if the version write then fails.
                    string updateDbNeedUpdatedQuery = @"UPDATE clients SET IsDBNeedUpdated = 0 WHERE clientName = 'LorvaTro';";
                    string updateVersionQuery = @"UPDATE clients SET clientERPVersion = @VersionNumber WHERE clientName = 'LorvaTro';";

                    using (MySqlCommand updateCmd = new MySqlCommand(updateDbNeedUpdatedQuery, externalConnection))
                    {
                        updateCmd.ExecuteNonQuery();
                    }
                    using (MySqlCommand updateVersionCmd = new MySqlCommand(updateVersionQuery, externalConnection))
                    {
                        updateVersionCmd.Parameters.AddWithValue("@VersionNumber", versionNumber);
                        updateVersionCmd.ExecuteNonQuery();
                    }

                    externalConnection.Close();
                }
                catch (Exception ex)
                {
                    // Errors are shown and not rethrown, so ApplyDatabaseUpdates returns normally
                    // either way.
                    MessageBox.Show("Erreur de connexion à la base de données externe : " + ex.Message,
                            "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        internal bool IsUpdateRequired()
        {
            using (MySqlConnection externalConnection = new MySqlConnection(_externalConnectionString))
            {
                try
                {
                    externalConnection.Open();

                    using (MySqlCommand command = new MySqlCommand("SELECT IsDBNeedUpdated FROM clients WHERE clientName = 'LorvaTro'", externalConnection))
                    {
                        // The scalar is cast straight to bool. If no row matches, or the value is
                        // NULL or of another type, the cast throws and the catch below handles it.
                        bool isDbNeedUpdated = (bool)command.ExecuteScalar();
                        if (!isDbNeedUpdated)
                        {
                            // The only path that returns false: the flag was read and is false.
                            return false;
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur de connexion à la base de données externe : " + ex.Message,
                            "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Reached when the flag is true and also after any error above, including a failed
            // connection, so an unreadable flag counts as an update being required.
            return true;
        }
    }
}
