/*
 * Defines the configuration type for the diagnostics history control; it adds nothing to
 * ControlDefinition and only supplies a serializable parameterless constructor.
 */
using System;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.Common;
using System.Windows.Media.Animation;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    [Serializable]
    public class DiagnosticsHistoryDefinition : ControlDefinition
    {
        #region Public Properties

        #region Configurable

        public DiagnosticsHistoryDefinition()
            : base()
        {
        }
        #endregion

        #endregion
    }

}
