// Stand-in for Infragistics' XamDataGrid (XAML namespace http://infragistics.com/DataPresenter):
// a plain WPF DataGrid that shows the records of its ItemsSource.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.DataPresenter")]

namespace Infragistics.DataPresenter
{
    public class XamDataGrid : DataGrid
    {
    }
}
