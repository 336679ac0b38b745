using IxvaVia.Functions;
using IxvaVia.General;
using Microsoft.Extensions.Configuration;
using System;
using System.Windows;
using System.Windows.Input;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_LoginScreen.xaml
    /// </summary>
    public partial class Frm_LoginScreen : Window
    {
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Configuration and Version are read only after the Fnc_Global calls that precede them, so
        /// their order matters.
        /// </summary>
        public Frm_LoginScreen()
        {
            InitializeComponent();

            // Initialisation de la configuration
            Fnc_Global.InitializeConfiguration();

            // Vérifiez et récupérez la version
            Fnc_Global.GetAssemblyVersion();

            // Configuration globale
            _configuration = Fnc_Global.Configuration;

            // Mettez à jour le contenu du label avec la version
            versionLbl.Content = $"Version : {Fnc_Global.Version}";

            // Lancer la vérification de mise à jour
            Updater.CheckForUpdate();
        }

        private void frm_LoginBtn_Exit_Click(object sender, RoutedEventArgs e)
        {
            AppUtils.CloseApplication(this);
        }

        private void frm_LoginBtn_Connexion_Click(object sender, RoutedEventArgs e)
        {
            string username = usernameTxtBx.Text;
            string password = passwordBx.Password;
            string erreurMessage = string.Empty;

            // Credentials are checked first, but the backup and schema updates below run for every
            // other username whether or not this check succeeded.
            bool isAuthenticated = Fnc_LoginScreen.LogUser(username, password, out erreurMessage);

            // Vérification spécifique pour l'administrateur
            if (username != "admin@admin.example")
            {
                // Obtenez les chaînes de connexion
                string localConnectionString = _configuration.GetConnectionString("LocalDb");
                // GetConnectionString reads the ConnectionStrings section and returns null when a
                // key is absent.
                string externalConnectionString = _configuration.GetConnectionString("ExternalDb");

                // Initialisation de la sauvegarde
                DatabaseBackup dbBackup = new DatabaseBackup(localConnectionString, externalConnectionString);
                // The backup call comes before ApplyDatabaseUpdates, so it runs before any schema
                // change made there.
                dbBackup.CheckAndPerformBackup();

                // Initialisation des mises à jour de la base de données
                DatabaseUpdate dbUpdate = new DatabaseUpdate(localConnectionString, externalConnectionString);
                dbUpdate.ApplyDatabaseUpdates();
            }

            if (isAuthenticated)
            {
                GetUsersInformations.GetUsersInformationsValue.username = username;
                // Connexion réussie
                Frm_Dashboard frm_DashboardScreen = new Frm_Dashboard();
                // Hidden rather than closed, so this window object stays alive while the dashboard
                // is open.
                this.Hide();
                frm_DashboardScreen.Show();
            }
            else
            {
                // Afficher un message pour le mot de passe incorrect
                MessageBox.Show(erreurMessage, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);

                // Réinitialiser les champs
                usernameTxtBx.Text = string.Empty;
                passwordBx.Password = string.Empty;
            }
        }

        private void usernameTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Déclenche le même événement que le clic sur le bouton
                frm_LoginBtn_Connexion_Click(sender, e);
            }
        }

        /// <summary>
        /// KeyEventArgs derives from RoutedEventArgs, so it is passed on directly; sender is the
        /// field, not the button.
        /// </summary>
        private void passwordBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Déclenche le même événement que le clic sur le bouton
                frm_LoginBtn_Connexion_Click(sender, e);
            }
        }
    }
}
