/*
 * Holds one method page with its WPF view and its page and layout definitions, and disposes the
 * page and view when the node is disposed.
 */
using System;
using System.Windows;

using uFdiUIP.Core.UI;


namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class PageNode : IDisposable
    {
        public IMethodPage Page
        {
            get
            {
                return _Page;
            }
            set
            {
                _Page = value;
            }
        }

        public UIElement View
        {
            get
            {
                return _View;
            }
            set
            {
                _View = value;
                // A null view is stored as is; a non-null element is made unable to take keyboard
                // focus.
                if (_View != null)
                {
                    _View.Focusable = false;
                }
            }
        }

        public MethodPageDefinition PageDefinition { get; set; }

        public MethodPageLayoutDefinition PageLayoutDefinition { get; set; }

        #region IDisposable Support

        private IMethodPage _Page = null;
        private UIElement _View = null;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_Page != null)
                {
                    _Page.Dispose();
                    // Clearing the field makes a second Dispose call skip the page.
                    _Page = null;
                }

                if (_View != null)
                {
                    // The view is disposed only when it also implements IControl, and the View
                    // property keeps its reference.
                    IControl control = _View as IControl;
                    if (control != null)
                    {
                        control.Dispose();
                        control = null;
                    }
                }

                // Only the layout definition is cleared; PageDefinition keeps its value.
                PageLayoutDefinition = null;
            }
        }

        #endregion
    }
}
