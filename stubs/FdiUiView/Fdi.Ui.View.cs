// Stand-in for the FDI device UI views (Fdi.Ui.View, Fdi.Ui.View.LayoutViews): the rendered page of a menu and its menu tree.
namespace Fdi.Ui.View
{
    /// <summary>A rendered UID page: its content and the menu tree shown in the navigation pane.</summary>
    public class UidView
    {
        public object View { get; set; }

        public object MenuTreeView { get; set; }
    }
}

namespace Fdi.Ui.View.LayoutViews
{
    using System.Windows.Controls;

    /// <summary>Tree of a device's root menu; its items are TreeViewItems whose DataContext is an IRootMenuViewModel.</summary>
    public class RootMenuView : TreeView
    {
    }
}
