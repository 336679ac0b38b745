// Stand-in for the Syncfusion SfDatePicker control, built on WPF's DatePicker.
using System;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.Input
{
    public class SfDatePicker : DatePicker
    {
        /// <summary>The picked date, null while none is picked.</summary>
        public DateTime? Value
        {
            get => SelectedDate;
            set => SelectedDate = value;
        }
    }
}
