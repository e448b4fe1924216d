/*
 * Builds WPF widgets and controls from DPI control definitions by looking up a DataTemplate whose
 * resource key is the definition's TypeOf value and instantiating its content. Initialize merges a
 * resource dictionary read from the DPI package into this control's resources, where those
 * templates are then found, so it belongs before any creation call. CreateWidget and CreateControl
 * share SelectTemplate for the lookup, then wire the new element to its definition, device, logger
 * and controller. CreateControl also applies the enable and visibility rules before registering
 * the control with its widget.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Windows.Markup;

using uFdiUIP.Core;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Common;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;
using System.Windows.Input;


namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class DeviceControlFactory : UserControl, IControlFactory
    {
        /// <summary>
        /// Logger handed on to every widget and control this factory creates and used for every
        /// error report here; the methods call it without a null check, so the constructor argument
        /// must not be null.
        /// </summary>
        protected ILogger _Log = null;

        public DeviceControlFactory(uFdiUIP.Core.Log.ILogger log)
        {
            _Log = log;
        }

        /// <summary>
        /// Returns the DataTemplate keyed by TypeOf, or null. A null definition, an empty TypeOf or
        /// a missing key is logged here, while a resource under that key that is not a DataTemplate
        /// yields null without a log entry.
        /// </summary>
        protected virtual DataTemplate SelectTemplate(ControlDefinition ctrlDefinition)
        {
            DataTemplate ret = null;

            if (null == ctrlDefinition)
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition is Null or Empty.");
              
            }
            else if (String.IsNullOrEmpty(ctrlDefinition.TypeOf))
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition doesn't have resource definition.");
            }
            else
            {
                try
                {
                    // FindResource searches this element's resources, including dictionaries
                    // merged by Initialize, then the application resources. It throws rather than
                    // returning null when the key is missing, hence the catch.
                    object resource = FindResource(ctrlDefinition.TypeOf);
                    if (null != resource) 
                        ret = resource as DataTemplate;
                }
                catch (ResourceReferenceKeyNotFoundException ex)
                {
                    _Log.Error(String.Format("ControlFactory::SelectTemplate:Failed to get the Data Template. Resource Key {0} not found. \n "
                                            + "Detailed information \n {1}", ctrlDefinition.TypeOf, ex.Message));                   
                }
            }
            return ret;
        }

        /// <summary>
        /// Create a UIP widget instance to be displayed. This is called at the widget startup.
        /// A DPI DataTemplate resource with a key defined by TYPE of Widget Control definition is 
        /// retreived. 
        /// </summary>
        /// <remarks>
        /// This is a run business method called at every widget startup.
        /// </remarks>
        /// <param name="device">A pointer to the current working device defining notion of device or HART Device</param>
        /// <param name="controlDefinition">A pointer to the Control definition defined in the DPI config file</param>
        /// <param name="operationMode">UIP operational mode for the widget - Edit, Basic, HistoryView</param>
        /// <returns></returns>
        public IWidget CreateWidget(IDeviceModel device, ControlDefinition controlDefinition, OperationMode operationMode)
        {
            if (null == controlDefinition)
            {
                _Log.Error("ControlFactory :: CreateWidget: DataTemplate is not found. controlDefinition is NUll.");
                return null;
            }

            // Retrieve a DPI resource. 
            DataTemplate dataTemplate = SelectTemplate(controlDefinition);

            if (null == dataTemplate)
            {
                
                _Log.Error(String.Format("ControlFactory::CreateWidget: DataTemplate is not found. Name = {0}, Type = {1}",controlDefinition.Name, controlDefinition.TypeOf));               
                return null;
            }
            
            // LoadContent builds a fresh element tree on each call, so every widget gets its own
            // instance.
            var content = dataTemplate.LoadContent() as UIElement;

            if (null == content) 
            {
                _Log.Error(String.Format("ControlFactory::CreateWidget:Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return null;
            }

            // The element must implement both IControl and IWidget; any other element is logged
            // and no widget is returned.
            if (content is IControl && content is IWidget)
            {
                // Definition, Device and Logger are all assigned before widget.Initialize runs,
                // and the Controller is read only after Initialize, when it is registered with the
                // device.
                IControl ctrlWidget = (content as IControl);
                ctrlWidget.Definition = controlDefinition;
                ctrlWidget.Device = device;
                ctrlWidget.Logger = _Log;

                IWidget widget = (content as IWidget);
                widget.Mode = operationMode;
                widget.Initialize();
                device.AddWidget(ctrlWidget.Controller);
                return widget;
            }

            _Log.Error(String.Format("ControlFactory::CreateWidget:Control is not a IControl and IWidget: Name = {0}, type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
            return null;

           
        }

        /// <summary>
        /// This method implements IControlFactory
        /// for each control, this method defines
        /// the Enabling rule for control.
        /// </summary>
        /// <param name="control"></param>
        public virtual void ApplyEnableRule(IControl control)
        {
            // In debug builds the asserts stop on a missing control or definition; otherwise the
            // method just returns and leaves Enabled unchanged.
            if (control == null)
            {
                
                Debug.Assert(false, "DPI Control is null");
                return;
            }

            if (control.Definition == null)
            {
               
                Debug.Assert(false, "DPI Control is null");
                return;
            }

           
            // default 
            control.Enabled = control.Definition.Enabled;

            // Apply the controls embedded in the GUI or complementary parameter logic
            if (!string.IsNullOrEmpty(control.Definition.Access))
            {
                // Rules apply in order, each overriding the last: definition Enabled, then Access,
                // then EnableIf, then observer mode. Access "Read" disables the control and
                // returns at once, skipping the later checks; Access values other than "Read" or
                // "ReadWrite" keep the prior value. Example: Enabled true, Access "ReadWrite" and
                // an EnableIf not matched by the device's feature set gives false; a matching
                // EnableIf on an observer device still ends false.
                if (control.Definition.Access == "Read")
                {
                    control.Enabled = false;
                    return;
                }
                else if (control.Definition.Access == "ReadWrite")
                {
                    control.Enabled = true;
                }
            }

            if (!String.IsNullOrEmpty(control.Definition.EnableIf) && control.Device != null)
            {
                // EnableIf replaces the earlier result outright, so a match can enable a control
                // whose definition has Enabled false.
                control.Enabled = control.Device.IsFeatureSetMatch(control.Definition.EnableIf);

            }

            // Apply global rule

            if (control.Device != null)
            {
                // An observer device disables every control that reaches this point, whatever the
                // earlier rules decided.
                if (control.Device.IsObserver)
                {
                    control.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Applies the visibility rule of the control.
        /// </summary>
        /// <param name="DPIControl"></param>
        public void ApplyVisibleRule(IControl DPIControl)
        {
            if (DPIControl == null)
            {              
                Debug.Assert(false, "DPI Control is null");
                return;
            }

            if (DPIControl.Definition == null)
            {
                Debug.Assert(false, "DPI Control is null");
                return;
            }

            // Definition Visible is the default. A non-empty IncludeIf replaces it with the
            // feature-set match, but only when a device is attached; without a device the default
            // stands.
            DPIControl.Visible = DPIControl.Definition.Visible;

            // Apply the controls embedded in the GUI or complementary parameter logic
            if (!String.IsNullOrEmpty(DPIControl.Definition.IncludeIf))
            {
                if (DPIControl.Device != null)
                {
                    DPIControl.Visible = DPIControl.Device.IsFeatureSetMatch(DPIControl.Definition.IncludeIf);
                }
            }
        }
    

        // Implementation of IWidgetFactory
        public IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition)
        {
            IControl control = null;

            DataTemplate dataTemplate = SelectTemplate(controlDefinition);
            if (null == dataTemplate)
            {
                _Log.Error(String.Format("DataTemplate is not found. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return control;
            }

            // The cast filters out templates whose root does not implement IControl; such content
            // is logged and discarded.
            control = dataTemplate.LoadContent() as IControl;
            if (null == control)
            {
                _Log.Error(String.Format("Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return control;
            }

            if (control is System.Windows.UIElement)
            {
                // Local tab navigation makes TabIndex values inside the control ordered among its
                // own children only.
                System.Windows.Input.KeyboardNavigation.SetTabNavigation(control as System.Windows.UIElement, System.Windows.Input.KeyboardNavigationMode.Local);
            }
            
            // Device comes from the owning widget, and all four links are set before Initialize.
            // The enable and visibility rules run after Initialize and before the control is added
            // to the widget.
            control.Definition = controlDefinition;
            control.Controller = widget;
            control.Device = widget.Device;
            control.Logger = _Log;
            control.Initialize();
           
            
            ApplyEnableRule(control);            
            ApplyVisibleRule(control);           

            widget.AddControl(control);
            return control;
        }

        #region IControlFactory Members--------------------------------

        /// <summary>
        /// Returns true only when the package yields a stream for the path and its XAML is merged.
        /// A null package, an empty path or a missing stream is logged and returns false. Malformed
        /// XAML, or a root that is not a ResourceDictionary, throws from Load or the cast and is
        /// not caught here. Each call adds another merged dictionary, and for duplicate keys WPF
        /// uses the one added last.
        /// </summary>
        public bool Initialize(IDPIPackage package, string ctrlDictionaryPath)
        {
            bool ret = false;

            if (package == null)
            {
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. DPI Package pointer is null");
                return ret;
            }

            if (String.IsNullOrEmpty(ctrlDictionaryPath))
            {             
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. Control Dictionary resource name is null or empty");
                return ret;
            }

            using (Stream fileStream = package.GetFileStream(ctrlDictionaryPath))
            {
                if (null != fileStream)
                {
                    ResourceDictionary ctrlDictionary = (ResourceDictionary)XamlReader.Load(fileStream);
                    Resources.MergedDictionaries.Add(ctrlDictionary);
                    ret = true;
                    fileStream.Close();
                }
                else
                {
                    _Log.Error(String.Format("DeviceControlFactory:: Initialize:Failed to load Control Dictionary file {0} , UI May not load properly.", ctrlDictionaryPath));
                }
            }
            return ret;
        }
        #endregion

    }

}
