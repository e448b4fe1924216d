/*
 * Returns true when the given TreeViewItem is the last container in its parent ItemsControl; for
 * example, index 2 of 3 items gives 2 == 3 - 1, so true. The value must be a parented
 * TreeViewItem, and ConvertBack always returns false.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
            return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
