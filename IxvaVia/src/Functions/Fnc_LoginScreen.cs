/*
 * Checks a login attempt in a fixed order: both fields must be non-empty, then an active license
 * row must exist for the username in the external database, then a matching user row must exist in
 * the local database. Only when all three pass is the username stored in the static
 * GetUsersInformationsValue for the rest of the session. Both connection strings come from
 * Fnc_Global.Configuration, so InitializeConfiguration has to have run first.
 */
using System;
using MySql.Data.MySqlClient;
using System.Windows;
using Microsoft.Extensions.Configuration;
using IxvaVia.General;
using IxvaVia.General.Clients;

namespace IxvaVia.Functions
{
    public static class Fnc_LoginScreen
    {
        public static bool LogUser(string username, string password, out string errorMessage)
        {
            // errorMessage is always assigned: empty on success, otherwise the text for the first
            // check that failed.
            errorMessage = string.Empty;

            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // The username is looked up in the license table's email column.
                if (IsLicenseValid(username))
                {
                    if (ValidateUser(username, password))
                    {
                        GetUsersInformations.GetUsersInformationsValue.username = username;
                        return true; // Connexion réussie
                    }
                    else
                    {
                        errorMessage = "Erreur sur le nom d'utilisateur et/ou le mot de passe";
                        return false; // Échec de la connexion
                    }
                }
                else
                {
                    errorMessage = "Licence invalide ou non trouvée";
                    return false; // Licence non valide
                }
            }
            else
            {
                errorMessage = "Veuillez remplir tous les champs";
                return false; // Champs non remplis
            }
        }

        private static bool ValidateUser(string username, string password)
        {
            string connectionString = Fnc_Global.Configuration.GetConnectionString("LocalDb");
            bool isValid = false;

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    // COUNT(*) > 0 accepts the login whenever at least one row has both columns
                    // equal to the given values, so duplicate rows make no difference.
                    MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM users WHERE username = @username AND password = @password", connection);
                    cmd.Parameters.AddWithValue("@username", username);
                    cmd.Parameters.AddWithValue("@password", password);
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    isValid = count > 0;

                }
                catch (Exception ex)
                {
                    // A database error is shown here and the method returns false, so LogUser then
                    // also reports the username/password message.
                    MessageBox.Show("Erreur lors de la connexion à la base de données interne : " + ex.Message,
                           "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return isValid;
        }

        private static bool IsLicenseValid(string email)
        {
            string connectionStringExternal = Fnc_Global.Configuration.GetConnectionString("ExternalDb");
            bool isValid = false;

            using (MySqlConnection connectionExternal = new MySqlConnection(connectionStringExternal))
            {
                try
                {
                    connectionExternal.Open();
                    // Only rows whose IsValide flag is true are counted, so a license row that
                    // exists but is flagged false gives 0 and fails the check.
                    MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM license WHERE email = @username AND IsValide = true", connectionExternal);
                    cmd.Parameters.AddWithValue("@username", email);
                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                    isValid = count > 0;
                }
                catch (Exception ex)
                {
                    // A connection or query error shows this box and leaves isValid false, so
                    // LogUser also returns the invalid-license message.
                    MessageBox.Show("Erreur lors de la connexion à la base de données externe : " + ex.Message,
                           "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

            return isValid; // La licence n'est pas valide ou n'existe pas
        }
    }
}
