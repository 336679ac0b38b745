/*
 * Holds application-wide values in static members: the configuration read from appsettings.json
 * next to the executable, and the assembly version string. InitializeConfiguration must run before
 * any code that reads Configuration, such as the login checks. GetAssemblyVersion must run before
 * DatabaseUpdate is constructed, because that constructor copies Version at that moment.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Globalization;
using IxvaVia.Functions.Database;

namespace IxvaVia.Functions
{
    public static class Fnc_Global
    {
        public static IConfiguration Configuration { get; private set; }
        public static string Version { get; private set; }
        public static void InitializeConfiguration()
        {
            //Methode pour configuree en français le DatePicker 
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");


            // With reloadOnChange, the built configuration picks up later edits to the file.
            var builder = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);

            string appSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");

            try
            {
                // optional: true would let Build succeed without the file, so a missing file is
                // turned into an exception here to reach the error path below.
                if (!File.Exists(appSettingsPath))
                {
                    throw new FileNotFoundException($"Le fichier appsettings.json est introuvable à : {appSettingsPath}");
                }

                Configuration = builder.Build();
                var connectionStrings = Configuration.GetSection("ConnectionStrings");
                // Only the names of the connection strings are written to the console, not their
                // values.
                foreach (var child in connectionStrings.GetChildren())
                {
                    Console.WriteLine(child.Key);
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.ToString(),
                                  "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);

                // Sans configuration, aucune connexion à la base n'est possible : l'application s'arrête.
                if (Configuration == null)
                {
                    // Exit code 1 ends the process at once. If an earlier call had already set
                    // Configuration, the error is shown and that older configuration stays in use.
                    Environment.Exit(1);
                }
            }
        }

        public static void GetAssemblyVersion()
        {
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static void ShutdownApplication()
        {
            Application.Current.Shutdown();
        }

    }
}
