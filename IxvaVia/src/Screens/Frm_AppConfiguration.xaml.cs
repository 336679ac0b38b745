/*
 * Opens the configuration dialogs from two buttons, each modal, so this window waits until the
 * dialog closes. The return button goes back to the dashboard.
 */
using IxvaVia.Screens.Config;
using System.Windows;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Logique d'interaction pour Frm_AppConfiguration.xaml
    /// </summary>
    public partial class Frm_AppConfiguration : Window
    {
        public Frm_AppConfiguration()
        {
            InitializeComponent();
        }

        // bouton Types de paiement
        private void config_btnPaymentType_Click(object sender, RoutedEventArgs e)
        {
            Frm_Config_PaymentType frm_Config_PaymentType = new Frm_Config_PaymentType();
            frm_Config_PaymentType.ShowDialog();
        }

        // bouton Types de permis
        private void config_btnPermitType_Click(object sender, RoutedEventArgs e)
        {
            Frm_Config_PermitType frm_Config_PermitType = new Frm_Config_PermitType();
            frm_Config_PermitType.ShowDialog();
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            Frm_Dashboard frm_Dashboard = new Frm_Dashboard();
            // The dashboard is created before this window closes and then shown modally, so this
            // handler does not return until the dashboard closes.
            this.Close();
            frm_Dashboard.ShowDialog();
        }
    }
}
