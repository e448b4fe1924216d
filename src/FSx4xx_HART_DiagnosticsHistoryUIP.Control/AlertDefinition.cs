/*
 * Holds one alert's settings as plain strings read from configuration: each public property
 * carries a ConfigXMLField attribute naming the XML field it maps to, and the class derives from
 * ConfigurationElement and is marked Serializable. Accessors only store and return their backing
 * fields, with no checks or conversions, so callers get back exactly the text the configuration
 * supplies, including null if a setter is given null.
 */
using System;
using uFdiUIP.Core.Configuration;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    /// <summary>
    /// This class defines the custom diagnostics history alert.
    /// </summary>
    [Serializable()]
    public class AlertDefinition : ConfigurationElement
    {
        /// <summary>
        /// Alert description.
        /// </summary>
        [ConfigXMLField("description")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // The value is stored as given, so assigning null replaces the empty-string
                // default.
                _Description = value;
            }
        }

        /// <summary>
        /// Alert code.
        /// </summary>
        private string _alertCode = string.Empty;
        [ConfigXMLField("alertCode")]
        public string AlertCode
        {
            get
            {
                return _alertCode;
            }
            set
            {
                _alertCode = value;
            }
        }

        /// <summary>
        /// Resolution.
        /// </summary>
        private string _resolution = String.Empty;
        [ConfigXMLField("resolution")]
        public string Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolution = value;
            }
        }

        /// <summary>
        /// Name of the assoicated resolution widget name.
        /// </summary>
        private string _additionalInfoWidget = String.Empty;
        [ConfigXMLField("additionalInfoWidget")]
        public string AdditionalInfoWidget
        {
            get
            {
                return _additionalInfoWidget;
            }
            set
            {
                _additionalInfoWidget = value;
            }
        }

        /// <summary>
        /// Image source.
        /// </summary>
        private string _imageSource = String.Empty;
        [ConfigXMLField("imgSource")]
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
            }
        }

        /// <summary>
        ///  Alert severity.
        /// </summary> 
        private string _severity = String.Empty;
        [ConfigXMLField("severity")]
        public string Severity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
            }
        }

        /// <summary>
        /// Unlike the other properties, IncludeIf is an auto-property with no initializer, so it
        /// reads null rather than empty until a value is assigned.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public string IncludeIf
        {
            get; set;
        }

        /// <summary>
        /// Field initializers run before the constructor wherever they are declared, so Description
        /// starts as an empty string even though this field comes last.
        /// </summary>
        private string _Description = string.Empty;

    }
}
