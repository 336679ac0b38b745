using System.Windows;

namespace IxvaVia.General
{
    /// <summary>
    /// Classe utilisée pour les fonctions utiles de l'application
    /// </summary>
    public static class AppUtils
    {
        // Fonction pour fermer l'application
        public static void CloseApplication(Window window)
        {
            // Shuts down the whole application, whatever window is passed.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// This static field is shared by every reader, so assigning it changes the value
        /// everywhere.
        /// </summary>
        public static string ButtonModifyContent = "Enregistrer";
    }
}
