using System;
using System.IO;
using System.Windows;
using MySqlConnector;

namespace IxvaVia.General
{
    /// <summary>
    /// Sauvegarde complète de la base locale avant une mise à jour du schéma.
    /// </summary>
    public class DatabaseBackup
    {
        private readonly string _localConnectionString;
        private readonly string _externalConnectionString;

        public DatabaseBackup(string localConnectionString, string externalConnectionString)
        {
            _localConnectionString = localConnectionString;
            _externalConnectionString = externalConnectionString;
        }

        /// <summary>
        /// Writes the dump only when the external database says that an update is due, with the
        /// same check DatabaseUpdate makes before it changes the schema.
        /// </summary>
        public void CheckAndPerformBackup()
        {
            DatabaseUpdate dbUpdate = new DatabaseUpdate(_localConnectionString, _externalConnectionString);
            if (dbUpdate.IsUpdateRequired())
            {
                PerformBackup();
            }
        }

        private void PerformBackup()
        {
            try
            {
                string directoryPath = @"F:\CylaLio\Backup";
                Directory.CreateDirectory(directoryPath);

                using (MySqlConnection connection = new MySqlConnection(_localConnectionString))
                using (MySqlCommand command = new MySqlCommand())
                using (MySqlBackup backup = new MySqlBackup(command))
                {
                    command.Connection = connection;
                    connection.Open();

                    // Un nouveau fichier par sauvegarde, nommé avec la base et la date et l'heure.
                    string fileName = $"{connection.Database}_{DateTime.Now:yyyyMMdd_HHmmss}.sql";
                    backup.ExportToFile(Path.Combine(directoryPath, fileName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de la sauvegarde de la base de données : " + ex.Message,
                        "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
