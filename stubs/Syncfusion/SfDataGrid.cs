// Stand-in for the Syncfusion SfDataGrid control, built on WPF's DataGrid.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>How the columns share the grid's width.</summary>
    public enum ColumnSizerType
    {
        None,
        Star
    }

    public class SfDataGrid : DataGrid
    {
        private ColumnSizerType columnSizer;

        public SfDataGrid()
        {
            // Read-only until AllowEditing is set, with no empty row for new entries.
            IsReadOnly = true;
            CanUserAddRows = false;
        }

        public bool AllowEditing
        {
            get => !IsReadOnly;
            set => IsReadOnly = !value;
        }

        /// <summary>
        /// The right button selects the row under the pointer, before the grid's own
        /// MouseRightButtonDown handlers open their menus on SelectedItem.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject element && ContainerFromElement(this, element) is DataGridRow row)
            {
                SelectedItem = row.Item;
            }
            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>Star shares the width evenly between the columns.</summary>
        public ColumnSizerType ColumnSizer
        {
            get => columnSizer;
            set
            {
                columnSizer = value;
                ColumnWidth = value == ColumnSizerType.Star
                    ? new DataGridLength(1, DataGridLengthUnitType.Star)
                    : DataGridLength.SizeToHeader;
            }
        }
    }
}
