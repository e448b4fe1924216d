// Stand-in for the FDI device UI view models (Fdi.Ui.ViewModel): the model behind an item of a RootMenuView.
namespace Fdi.Ui.ViewModel
{
    public enum MenuItemKind
    {
        RootMenu,
        EntryPoints,
        DTMSubComponentEntryPointContainer,
        Menu
    }

    public interface IRootMenuViewModel
    {
        MenuItemKind MenuItemKind { get; }

        object Tag { get; set; }
    }

    public class RootMenuViewModel : IRootMenuViewModel
    {
        public RootMenuViewModel(string label, MenuItemKind kind)
        {
            this.Label = label;
            this.MenuItemKind = kind;
        }

        public string Label { get; private set; }

        public MenuItemKind MenuItemKind { get; private set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return this.Label;
        }
    }
}
