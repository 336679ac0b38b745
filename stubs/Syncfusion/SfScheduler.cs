// Stand-in for the Syncfusion SfScheduler control: the items of ItemsSource listed as appointments
// in date order, shown from DisplayDate on. A double-click on one raises AppointmentEditorOpening;
// it has no editor, dragging or resizing of its own.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Scheduler
{
    /// <summary>Names the properties of an item that give each part of its appointment.</summary>
    public class AppointmentMapping
    {
        public string Subject { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string AppointmentBackground { get; set; }
    }

    public class ScheduleAppointment
    {
        public string Subject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Brush AppointmentBackground { get; set; }
    }

    public class AppointmentEditorOpeningEventArgs : CancelEventArgs
    {
        public AppointmentEditorOpeningEventArgs(ScheduleAppointment appointment)
        {
            Appointment = appointment;
        }

        public ScheduleAppointment Appointment { get; }
    }

    public class AppointmentDragStartingEventArgs : CancelEventArgs
    {
    }

    public class AppointmentResizingEventArgs : EventArgs
    {
        public bool CanContinueResize { get; set; } = true;
    }

    public class SfScheduler : UserControl
    {
        private readonly ListBox appointmentList = new ListBox();
        private IEnumerable itemsSource;

        public SfScheduler()
        {
            Content = appointmentList;
            appointmentList.MouseDoubleClick += AppointmentList_MouseDoubleClick;
        }

        public event EventHandler<AppointmentEditorOpeningEventArgs> AppointmentEditorOpening;
        // This stand-in has no dragging or resizing, so it never raises these two.
#pragma warning disable CS0067
        public event EventHandler<AppointmentDragStartingEventArgs> AppointmentDragStarting;
        public event EventHandler<AppointmentResizingEventArgs> AppointmentResizing;
#pragma warning restore CS0067

        public AppointmentMapping AppointmentMapping { get; set; } = new AppointmentMapping();

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= Items_CollectionChanged;
                }
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += Items_CollectionChanged;
                }
                ShowAppointments();
            }
        }

        /// <summary>
        /// The date the list is brought to when the appointments are shown. Setting it does not
        /// scroll, so that a click in the list never moves it under the pointer.
        /// </summary>
        public DateTime DisplayDate { get; set; } = DateTime.Today;

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowAppointments();
        }

        private void ShowAppointments()
        {
            appointmentList.Items.Clear();
            if (itemsSource == null)
            {
                return;
            }

            foreach (ScheduleAppointment appointment in itemsSource.Cast<object>().Select(ToAppointment).OrderBy(a => a.StartTime))
            {
                var item = new ListBoxItem
                {
                    Content = $"{appointment.StartTime:g} - {appointment.EndTime:t}   {appointment.Subject}",
                    Tag = appointment
                };
                if (appointment.AppointmentBackground != null)
                {
                    item.Background = appointment.AppointmentBackground;
                    item.Foreground = Brushes.White;
                }
                appointmentList.Items.Add(item);
            }

            // Brings the first appointment that starts on or after DisplayDate into view.
            ListBoxItem first = appointmentList.Items.Cast<ListBoxItem>()
                .FirstOrDefault(i => ((ScheduleAppointment)i.Tag).StartTime >= DisplayDate.Date);
            if (first != null)
            {
                appointmentList.ScrollIntoView(first);
            }
        }

        private ScheduleAppointment ToAppointment(object item)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
            object Read(string name) => name == null ? null : properties[name]?.GetValue(item);

            return new ScheduleAppointment
            {
                Subject = Read(AppointmentMapping.Subject)?.ToString(),
                StartTime = Read(AppointmentMapping.StartTime) as DateTime? ?? default,
                EndTime = Read(AppointmentMapping.EndTime) as DateTime? ?? default,
                AppointmentBackground = Read(AppointmentMapping.AppointmentBackground) as Brush
            };
        }

        private void AppointmentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (appointmentList.SelectedItem is ListBoxItem item)
            {
                AppointmentEditorOpening?.Invoke(this, new AppointmentEditorOpeningEventArgs((ScheduleAppointment)item.Tag));
            }
        }
    }
}
