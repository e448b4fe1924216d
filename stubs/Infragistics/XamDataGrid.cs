// Stand-in for Infragistics' XamDataGrid (XAML namespace http://infragistics.com/DataPresenter):
// a plain WPF DataGrid that shows the records of its DataSource.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.DataPresenter")]

namespace Infragistics.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(XamDataGrid),
            new PropertyMetadata(null, (grid, e) => ((XamDataGrid)grid).ItemsSource = (IEnumerable)e.NewValue));

        /// <summary>The records the grid shows.</summary>
        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
    }
}
