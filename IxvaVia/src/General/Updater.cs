/*
 * Checks a remote text file for a newer application version and, if the user agrees, replaces the
 * installed product. Both installer files are downloaded to the temp folder, the installed product
 * is removed by its product code, the setup executable runs, and then the MSI is installed
 * silently. Each external program is launched elevated and awaited before the next step starts.
 * The application shuts down only after the final install returns exit code 0, and failures at any
 * step end in a message box rather than an exception to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Windows;
using System.Threading;

namespace IxvaVia.General
{
    public class Updater
    {
        private const string VersionUrl = "https://updates.example/installer/LorvaTro/version.txt";
        private const string DownloadUrl = "https://updates.example/installer/LorvaTro/LorvaTroSetup.msi";
        private const string DownloadUrlSetup = "https://updates.example/installer/LorvaTro/setup.exe";
        /// <summary>
        /// Passed to msiexec /x, which removes the installed product registered under this code.
        /// </summary>
        private const string ProductCode = "{A2C87028-984E-4F32-85D1-9C4A907FFC0E}";

        public static void CheckForUpdate()
        {

                    try
                    {
                        // Both versions must parse as System.Version. A malformed remote value
                        // makes the Version constructor throw, and the catch below turns that into
                        // a message.
                        string currentVersion = GetCurrentVersion();
                        string latestVersion = GetLatestVersion();

                        if (IsNewVersionAvailable(currentVersion, latestVersion))
                        {
                            if (MessageBox.Show("Une nouvelle version est disponible. Voulez-vous mettre l'application à jour?",
                                                "Mise à jour disponible", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                DownloadAndUpdate();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erreur lors de la vérification des mises à jour : " + ex.Message);
                    }
        }

        private static string GetCurrentVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private static string GetLatestVersion()
        {
            using (WebClient client = new WebClient())
            {
                // Trim drops surrounding whitespace such as a trailing newline, which the Version
                // parser would otherwise reject.
                return client.DownloadString(VersionUrl).Trim();
            }
        }

        private static bool IsNewVersionAvailable(string currentVersion, string latestVersion)
        {
            Version current = new Version(currentVersion);
            Version latest = new Version(latestVersion);
            return latest.CompareTo(current) > 0;
        }

        private static void DownloadAndUpdate()
        {
                    try
                    {
                        string msiFilePath = Path.Combine(Path.GetTempPath(), "LorvaTroSetup.msi");
                        string exeFilePath = Path.Combine(Path.GetTempPath(), "setup.exe");

                        // Both files are downloaded before anything is uninstalled, so a download
                        // failure leaves the current installation in place.
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(DownloadUrl, msiFilePath);
                            client.DownloadFile(DownloadUrlSetup, exeFilePath);
                        }

                        // Désinstaller l'ancienne version avant de lancer l'installateur
                        if (UninstallOldVersion())
                        {
                            ProcessStartInfo startInfo = new ProcessStartInfo(exeFilePath);
                            startInfo.UseShellExecute = true;
                            // The runas verb requests elevation and only takes effect through the
                            // shell, hence UseShellExecute. Process.Start can return null in that
                            // mode, and the ?. then skips the wait.
                            startInfo.Verb = "runas"; // Exécuter en tant qu'administrateur

                            // Démarre le processus et attend qu'il se termine
                            Process.Start(startInfo)?.WaitForExit();

                            Thread.Sleep(500);

                            // Installer la nouvelle version
                            ProcessStartInfo installStartInfo = new ProcessStartInfo
                            {
                                FileName = "msiexec.exe",
                                Arguments = $"/i \"{msiFilePath}\" /qn REINSTALL=ALL REINSTALLMODE=vomus",
                                // The verb is only honoured through the shell. /qn already
                                // keeps the install without a window.
                                UseShellExecute = true,
                                CreateNoWindow = true,
                                Verb = "runas" // Exécuter en tant qu'administrateur
                            };
                            // /qn runs the MSI with no UI, and REINSTALL=ALL makes every feature
                            // install from the downloaded package. The code waits for msiexec so
                            // its exit code can be checked.
                            Process install = Process.Start(installStartInfo);
                            install.WaitForExit();

                            // The old version is already gone: a failed install is reported
                            // rather than shutting down as if the update had succeeded.
                            if (install.ExitCode != 0)
                            {
                                MessageBox.Show("L'installation de la nouvelle version a échoué (code " + install.ExitCode + "). Veuillez réinstaller l'application.");
                                return;
                            }

                            // Reached only after both msiexec runs returned 0; the exit code of
                            // the setup executable is not examined.
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            MessageBox.Show("La désinstallation de l'ancienne version a échoué. La mise à jour ne peut pas être installée.");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erreur lors du téléchargement ou du lancement de l'installateur : " + ex.Message);
                    }
        }

        private static bool UninstallOldVersion()
        {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "msiexec.exe",
                        Arguments = $"/x {ProductCode} /quiet /norestart",
                        UseShellExecute = true,
                        Verb = "runas" // Exécuter en tant qu'administrateur
                    };

                    // /quiet suppresses the uninstall UI and /norestart stops an automatic reboot.
                    // Only exit code 0 counts as success, and a launch error returns false, so no
                    // install is attempted.
                    Process process = Process.Start(startInfo);
                    process.WaitForExit();

                    return process.ExitCode == 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la désinstallation de l'ancienne version : " + ex.Message);
                    return false;
                }
        }
    }
}
