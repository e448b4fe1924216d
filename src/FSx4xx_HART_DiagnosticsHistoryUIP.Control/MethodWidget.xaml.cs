using System.Windows;
using System.Windows.Controls;


namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Logic behind Method widget window
    /// </summary>
    public partial class MethodWidget : WidgetControl
    {
    }
}
