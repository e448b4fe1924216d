/*
 * Builds a WPF grid from a GridDefinition. Initialize checks the definition and then adds the
 * column and row definitions. It asks the device's ControlFactory for one child per child
 * definition and places each child by a running row and column cursor. It then applies keyboard
 * tab navigation, the margin and the enabled state. Device, Controller, Logger and Definition must
 * be set before Initialize, since the build and its error paths read them. Enabled and Visible can
 * be set from any thread: the UI change is queued to the dispatcher, while PropertyChanged fires
 * at once on the caller's thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using uFdiUIP.Core;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class GridLayout : System.Windows.Controls.Grid, IControl
    {
        public GridLayout() : base() { }

        public ControlDefinition Definition { get; set; }

        public IWidgetController Controller { get; set; }

        public IDeviceModel Device { get; set; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// Backing field that the getter returns. It starts false, so Enabled reads false until
        /// something sets it, whatever the grid's own IsEnabled is.
        /// </summary>
        public bool _Enabled = false;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    // Off the UI thread the change is queued at ApplicationIdle, so IsEnabled
                    // updates after PropertyChanged below has already fired. The lambda reads
                    // _Enabled when it runs, so several quick sets queue several calls that all
                    // apply the newest value.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                OnPropertyChanged("Enabled");
            }
        }

        public bool _Visible = false;
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Unlike Enabled, this lambda captures value, so each queued call applies
                        // the value of its own set. They run in order at the same priority, so the
                        // last set still ends up applied.
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
                OnPropertyChanged("Visible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add      { _PropertyChanged += value; }
            remove   { _PropertyChanged -= value; }
        }
        /// <summary>
        /// The explicit add and remove accessors store handlers in this field, which
        /// OnPropertyChanged reads.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = _PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Stops without building when Definition is null or is not a GridDefinition, logging
        /// through Logger, which therefore must be set. A BuildLayout that returns early does not
        /// stop the later steps: tab navigation, margin and Enabled are still applied.
        /// </summary>
        public void Initialize()
        {
            if (this.Definition == null)
            {
                this.Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Definition is null", LogType.FileOnly);
                return;
            }

            GridDefinition Layoutdefinition = this.Definition as GridDefinition;
            if (Layoutdefinition == null)
            {
                this.Logger.Error("GridLayout::Initialize: Failed to Initialize Grid Layout. Unable to typecast Definition to GridDefinition", LogType.FileOnly);
                return;
            }
            
            BuildLayout(Layoutdefinition);

            //Tab Control Support, Helps in Navigating through controls using Keyboard i.e. Tab and Shift+Tab
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);

            SetMargin(Layoutdefinition);

            // Set through Enabled, so the getter and its notification follow the definition.
            this.Enabled = this.Definition.Enabled;
        }

        /// <summary>
        /// Reads Margin as comma-separated left, top, right, bottom. Empty entries are dropped
        /// before counting, so "5,,10,5,0" gives Thickness(5, 10, 5, 0), and entries past the
        /// fourth are ignored. Fewer than four entries, or any value double.TryParse rejects,
        /// leaves Margin as it was.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }
            double nLeft = 0.0, nTop = 0.0, nRight = 0.0, nBottom = 0.0;
            string[] arrMargin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (arrMargin.Count() < 4)
            {
                Logger.Debug("GridLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            if (!double.TryParse(arrMargin[0].ToString(), out nLeft))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", arrMargin[0]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(arrMargin[1].ToString(), out nTop))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", arrMargin[1]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(arrMargin[2].ToString(), out nRight))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", arrMargin[2]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(arrMargin[3].ToString(), out nBottom))
            {
                Logger.Debug(string.Format("GridLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", arrMargin[3]), LogType.FileOnly);
                return;
            }

            this.Margin = new Thickness(nLeft, nTop, nRight, nBottom);
        }

        /// <summary>
        /// A null child list or a missing Device, ControlFactory or Controller stops the build
        /// before any row or column is added. Children are placed left to right on the current row.
        /// Each child's Prepend and Append move the column cursor before and after it, and IsLast
        /// ends the row.
        /// </summary>
        private void BuildLayout(GridDefinition gridDefinition)
        {
            if (null == gridDefinition)
            {
                this.Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }

            if (null == gridDefinition.Children)
            {
                this.Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }

            if (this.Device == null || Device.ControlFactory == null || this.Controller == null)
            {
                this.Logger.Error("GridLayout::BuildLayout: Failed to build Grid Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }


            //Define Grid Columns
            for (int i = 0; i < gridDefinition.ColumnCount; i++)
            {
                var column = new System.Windows.Controls.ColumnDefinition();
                // Width -1 gives every column an equal star share, so ColumnCount 4 yields four
                // quarter-width columns. Any other Width makes each column a fixed 20 pixels.
                if (this.Definition.Width == -1) //Star means the Layout should be auto adjusted
                {
                    column.Width = new GridLength(1, GridUnitType.Star);
                }
                else  //Manually define the layout Height and Width
                {
                    column.Width = new GridLength(20, GridUnitType.Pixel);
                }
                this.ColumnDefinitions.Add(column);
            }

            //Define one Row to Start with
            System.Windows.Controls.RowDefinition rndef = new System.Windows.Controls.RowDefinition();
            rndef.Height = new GridLength(1, GridUnitType.Auto);
            // Rows use Auto height. This first row is added before any child, so row 0 exists for
            // the first placement, and each IsLast child adds the next row.
            this.RowDefinitions.Add(rndef);

            int curRow = 0;
            int curCol = 0;

            //Create Controls and add the controls to Grid
            foreach (IConfigurationElement confItem in gridDefinition.Children)
            {
                ControlDefinition CtrlDefIm = confItem as ControlDefinition;
                if (CtrlDefIm == null)
                {
                    this.Logger.Error(string.Format("GridLayout::AddControl: Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    // Returning here leaves the children already added in the grid, so a bad entry
                    // stops the build partway.
                    return;
                }

                // The shared Controller is passed to the factory for every child. A result that is
                // not a UIElement is treated as a failure.
                UIElement ctrlIM = Device.ControlFactory.CreateControl(Controller, CtrlDefIm) as UIElement;

                if (ctrlIM == null)
                {
                    this.Logger.Error(string.Format("GridLayout::BuildLayout: Failed to build Grid Layout. Failed to create control for the definition {0} ", gridDefinition.Name), LogType.FileOnly);
                    return;
                }

                // Worked example: at column 0, a child with Prepend 1, Span 2 and Append 1 is set
                // at column 1 spanning 2, which leaves the cursor at 4.
                if(CtrlDefIm.Prepend > 0)
                {
                    TextBlock tBlk = new TextBlock();
                    Grid.SetColumn(tBlk, curCol);
                    Grid.SetRow(tBlk, curRow);
                    Grid.SetColumnSpan(tBlk, CtrlDefIm.Prepend);
                    curCol += CtrlDefIm.Prepend;
                }
    
                Grid.SetColumn(ctrlIM, curCol);
                Grid.SetRow(ctrlIM, curRow);
                Grid.SetColumnSpan(ctrlIM, CtrlDefIm.Span);

                this.Children.Add(ctrlIM);
                curCol += CtrlDefIm.Span;

                if (CtrlDefIm.Append > 0)
                {
                    TextBlock tBlk = new TextBlock();
                    Grid.SetColumn(tBlk, curCol);
                    Grid.SetRow(tBlk, curRow);
                    Grid.SetColumnSpan(tBlk, CtrlDefIm.Append);
                    curCol += CtrlDefIm.Append;
                }

                // IsLast moves the cursor to column 0 of a newly added Auto row. Without it, the
                // next child continues on the same row from the current cursor.
                if (CtrlDefIm.IsLast)
                {
                    System.Windows.Controls.RowDefinition rowdef = new System.Windows.Controls.RowDefinition();
                    rowdef.Height = new GridLength(1, GridUnitType.Auto);
                    this.RowDefinitions.Add(rowdef);
                    curRow++;
                    curCol = 0;
                }
            }
        }

        #region IDisposable Interface

        /// <summary>
        /// Dispose Implementation
        /// </summary>
        public void Dispose() 
        { 
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// Dispose function Implementation
        /// </summary>
        /// <param name="disposable">bool to determine final cleanup to be done</param>
        public virtual void Dispose(bool disposable)
        {
            // The children belong to the UI thread, so a call from another thread runs the whole
            // dispose there and blocks until it is done.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => Dispose(disposable)));
                return;
            }
            if (disposable == true)
            {
                //Call Dispose on every child control of the grid
                if (this.Children != null)
                {
                    // Each child is taken as an IControl and disposed before the Children
                    // collection is cleared.
                    foreach (IControl control in this.Children)
                    {
                        if (control == null)
                            continue;
                        
                        control.Dispose();
                    }
                }

                if(this.Dispatcher.CheckAccess())
                {
                    this.Children.Clear();
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Children.Clear();
                    }));
                }
            }

            // These references are dropped whatever disposable is, so a later Initialize needs
            // them set again.
            Device = null;
            Controller = null;
            Definition = null;
        }

        #endregion
    }
}
