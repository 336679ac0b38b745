/*
 * Shows contract due dates from the permits_contract table as one-hour appointments in a
 * Syncfusion scheduler, and sends a click on an appointment to a permit-editing window. The
 * constructor builds the configuration, fills the events collection from the database, and only
 * then binds it to the scheduler. Opening an appointment cancels the built-in editor, saves the
 * displayed date in currentCalendarDate, parses the subject back into contract number and client,
 * and hides this window. OnActivated and GotFocus put that saved date back when the window
 * returns. Dragging and resizing are blocked, so appointments stay at the times loaded from the
 * database.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using Syncfusion.UI.Xaml.Scheduler;
using System.Windows.Media;

namespace IxvaVia.Screens
{
    /// <summary>
    /// Item type of the events collection, which the constructor binds as the scheduler's
    /// ItemsSource; LoadEventsFromDatabase sets every property except EventId, which stays at zero.
    /// </summary>
    public class ClientCalendarEvents
    {
        public int EventId { get; set; }
        public string EventName { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public SolidColorBrush BackgroundColor { get; set; } // Nouvelle propriété pour la couleur de fond
    }

    public partial class Frm_ClientsCalendar : Window
    {
        /// <summary>
        /// Readonly, so only the constructor assigns it, either from appsettings.json or from
        /// Fnc_Global.Configuration; LoadEventsFromDatabase and GetEventIdFromDatabase read the
        /// LocalDb connection string from it.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        /// <summary>
        /// An ObservableCollection, so any later Add or Remove raises change notifications to the
        /// bound scheduler.
        /// </summary>
        private ObservableCollection<ClientCalendarEvents> events;
        /// <summary>
        /// Display date saved when an appointment is opened; default(DateTime) means nothing has
        /// been saved yet, and OnActivated and GotFocus test for exactly that value.
        /// </summary>
        private DateTime currentCalendarDate;

        public Frm_ClientsCalendar()
        {
            InitializeComponent();
            // Only the UI culture of the current thread changes, after InitializeComponent, so it
            // affects resource lookups made from here on and not number or date formatting.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
            events = new ObservableCollection<ClientCalendarEvents>();

            // Charger la configuration appsettings.json
            var builder = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
                .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            // With optional: true a missing file does not throw, but Build can still throw on a
            // malformed file, which sends control to the catch.
            try
            {
                _configuration = builder.Build();
                // Writes only the names of the connection strings to the console, not their
                // values.
                foreach (var child in _configuration.GetSection("ConnectionStrings").GetChildren())
                {
                    Console.WriteLine(child.Key);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors du chargement du fichier appsettings.json : " + ex.Message, "Erreur de chargement", MessageBoxButton.OK, MessageBoxImage.Error);
                // The settings read at login stand in, so the window can still reach the database.
                _configuration = Functions.Fnc_Global.Configuration;
            }

            // Events are loaded before binding; the scheduler gets the same collection instance
            // and so sees every row added here.
            LoadEventsFromDatabase();
            calendarAPClients.ItemsSource = events;
        }

        private void LoadEventsFromDatabase()
        {
            string connectionString = _configuration.GetConnectionString("LocalDb");
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    // Every contract row is loaded with no filter, and each row becomes one
                    // appointment.
                    string selectQuery = "SELECT * FROM permits_contract";

                    connection.Open();

                    MySqlCommand command = new MySqlCommand(selectQuery, connection);
                    MySqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // The subject has the form "number - client - state". The " - "
                        // separator is what ExtractContractDetails relies on to recover the
                        // number and client.
                        string eventName = $"{reader.GetString("contractNumber")} - {reader.GetString("contractClient")} - {reader.GetString("contractState")}";
                        // Only the end date is read; the appointment is the hour ending at it, so
                        // a due time of 14:00 gives 13:00 to 14:00. A NULL in any column read here
                        // throws and ends the loop, while rows already added stay in events.
                        DateTime eventTo = reader.GetDateTime("contractDateTo");
                        DateTime eventFrom = eventTo.AddHours(-1);

                        events.Add(new ClientCalendarEvents
                        {
                            EventName = eventName,
                            From = eventFrom,
                            To = eventTo,
                            BackgroundColor = new SolidColorBrush(System.Windows.Media.Colors.Blue)
                        });
                    }

                    reader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la connexion à la base de données interne : " + ex.Message, "Erreur de connexion", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Writes one appointment to the calendar table: it looks for a row with the same name,
        /// start and end, updates that row's columns by id if one exists, and inserts a new row
        /// otherwise.
        /// </summary>
        private void SaveOrUpdateEvent(ClientCalendarEvents eventDetails)
        {
            string connectionString = "Server=localhost;Port=3309;Database=clientscalendar;User Id=root;Password='';";

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand checkCommand = new MySqlCommand("SELECT id FROM calendar WHERE calendarEventName = @calendarEventName AND calendarEventFrom = @calendarEventFrom AND calendarEventTo = @calendarEventTo", connection);

                checkCommand.Parameters.AddWithValue("@calendarEventName", eventDetails.EventName);
                checkCommand.Parameters.AddWithValue("@calendarEventFrom", eventDetails.From);
                checkCommand.Parameters.AddWithValue("@calendarEventTo", eventDetails.To);

                MySqlDataReader reader = null;

                try
                {
                    connection.Open();
                    reader = checkCommand.ExecuteReader();

                    // When several rows match, only the first one read is updated.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        int existingEventId = reader.GetInt32(0);
                        // The reader must be closed before the update runs, because a
                        // MySqlConnection allows only one open data reader at a time; the insert
                        // branch closes it for the same reason.
                        reader.Close();

                        MySqlCommand updateCommand = new MySqlCommand("UPDATE calendar SET calendarEventName = @NewEventName, calendarEventFrom = @NewEventFrom, calendarEventTo = @NewEventTo WHERE id = @ID", connection);
                        updateCommand.Parameters.AddWithValue("@ID", existingEventId);
                        updateCommand.Parameters.AddWithValue("@NewEventName", eventDetails.EventName);
                        updateCommand.Parameters.AddWithValue("@NewEventFrom", eventDetails.From);
                        updateCommand.Parameters.AddWithValue("@NewEventTo", eventDetails.To);
                        updateCommand.ExecuteNonQuery();

                        MessageBox.Show("Event updated successfully.");
                    }
                    else
                    {
                        reader.Close();

                        MySqlCommand insertCommand = new MySqlCommand("INSERT INTO calendar (calendarEventName, calendarEventFrom, calendarEventTo) VALUES (@EventName, @EventFrom, @EventTo)", connection);
                        insertCommand.Parameters.AddWithValue("@EventName", eventDetails.EventName);
                        insertCommand.Parameters.AddWithValue("@EventFrom", eventDetails.From);
                        insertCommand.Parameters.AddWithValue("@EventTo", eventDetails.To);
                        insertCommand.ExecuteNonQuery();

                        MessageBox.Show("Event inserted successfully.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred: " + ex.Message);
                }
                finally
                {
                    // Covers the case where an exception is thrown before either branch has closed
                    // the reader.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Linear search of the in-memory events by exact name and both times, returning the first
        /// match or null. DateTime equality compares ticks only and ignores Kind.
        /// </summary>
        private ClientCalendarEvents FindEventByName(string eventName, DateTime from, DateTime to)
        {
            foreach (ClientCalendarEvents eventItem in events)
            {
                if (eventItem.EventName == eventName && eventItem.From == from && eventItem.To == to)
                {
                    return eventItem;
                }
            }
            return null;
        }

        private void calendarAPClients_AppointmentEditorOpening(object sender, AppointmentEditorOpeningEventArgs e)
        {
            // Cancelling stops the scheduler's own appointment editor, and
            // Frm_PermitsModify_FromCalendar is shown in its place.
            e.Cancel = true;

            // Saved before the window hides, so the same period can be shown again when it
            // returns.
            this.currentCalendarDate = calendarAPClients.DisplayDate;

            string subject = e.Appointment.Subject;
            DateTime startTime = e.Appointment.StartTime;
            DateTime endTime = e.Appointment.EndTime;

            // A subject without the separator yields two empty strings, and those are what the
            // permit window receives.
            var (contractNumber, contractClient) = ExtractContractDetails(subject);

            int eventId = GetEventIdFromDatabase(contractNumber, contractClient, startTime, endTime);

            Frm_PermitsModify_FromCalendar permitsModify_FromCalendar = new Frm_PermitsModify_FromCalendar(contractNumber, contractClient);
            permitsModify_FromCalendar.Show();
            // Hidden rather than closed, so this instance and its saved date remain available if
            // it is shown again.
            this.Hide();
        }

        protected override void OnActivated(EventArgs e)
        {
            // The base call comes first so the Activated event is still raised before the date is
            // restored.
            base.OnActivated(e);

            if (this.currentCalendarDate != default(DateTime))
            {
                calendarAPClients.DisplayDate = this.currentCalendarDate;
            }
        }

        /// <summary>
        /// Splits on the " - " separator only. "QC-2026-0117 - CNE-02 - QC" gives
        /// ("QC-2026-0117", "CNE-02").
        /// </summary>
        private (string contractNumber, string contractClient) ExtractContractDetails(string subject)
        {
            string[] parts = subject.Split(new string[] { " - " }, StringSplitOptions.None);

            if (parts.Length >= 2)
            {
                return (parts[0], parts[1]);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Looks up permits_contract by contract number and returns the id of the first row read.
        /// It returns 0 when no row matches or the query fails, and shows a message box in both
        /// cases.
        /// </summary>
        private int GetEventIdFromDatabase(string contractNumber, string contractClient, DateTime startTime, DateTime endTime)
        {
            int eventId = 0;

            string connectionString = _configuration.GetConnectionString("LocalDb");
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand command = new MySqlCommand("SELECT id FROM permits_contract WHERE contractNumber = @contractNumber;", connection);
                command.Parameters.AddWithValue("@contractNumber", contractNumber);
                command.Parameters.AddWithValue("@contractClient", contractClient);

                try
                {
                    connection.Open();
                    MySqlDataReader reader = command.ExecuteReader();

                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                        }
                        // Reads the id by column name, so the order of the selected columns does
                        // not matter.
                        eventId = reader.GetInt32("id");
                    }
                    else
                    {
                        MessageBox.Show("Aucun événement trouvé avec les paramètres fournis.");
                    }

                    reader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de la récupération de l'ID de l'événement : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return eventId;
        }

        private void calendarAPClients_AppointmentDragStarting(object sender, AppointmentDragStartingEventArgs e)
        {
            // Cancelling every drag keeps each appointment's times tied to the contract's stored
            // end date.
            e.Cancel = true;
        }

        private void calendarAPClients_AppointmentResizing(object sender, AppointmentResizingEventArgs e)
        {
            // Setting CanContinueResize to false stops any resize, for the same reason as the drag
            // handler.
            e.CanContinueResize = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Frm_Dashboard frm_Dashboard = new Frm_Dashboard();
            // This window closes before the dashboard opens modally, and the handler waits at
            // ShowDialog until the dashboard is closed.
            this.Close();
            frm_Dashboard.ShowDialog();
        }

        private void calendarAPClients_GotFocus(object sender, RoutedEventArgs e)
        {
            // As in OnActivated, the calendar keeps its own date until one has been saved.
            if (this.currentCalendarDate != default(DateTime))
            {
                calendarAPClients.DisplayDate = currentCalendarDate; // Set the calendar display date
            }
        }
    }
}
