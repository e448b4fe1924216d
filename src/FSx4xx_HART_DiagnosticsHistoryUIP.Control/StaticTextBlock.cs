using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// Control of a StaticTextBlockDefinition: shows its label text, which SetLabelText changes (e.g. the error message
    /// of a method's error page).
    /// </summary>
    public class StaticTextBlock : DataControl
    {
        public StaticTextBlock()
        {
            var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            textBlock.SetBinding(TextBlock.TextProperty, new Binding("LabelText") { Source = this });
            Content = textBlock;
        }
    }
}
