/*
 * Widget controller whose control lookup returns the most recently registered control for a name.
 * It returns null when the dictionary is missing, has no entry for the name, or the entry is
 * empty. Cancelling requests only unsubscribes.
 */
using System.Linq;
using uFdiUIP.Core.Device;
using uFdiUIP.Core.Log;
using uFdiUIP.Core.UI;

namespace FSx4xx_HART_DiagnosticsHistoryUIP.Control
{
    public class MethodWidgetController : WidgetController
    {
        public MethodWidgetController(IDeviceModel device, ILogger logger) : base(device, logger) { }

        public override IControl GetControl(string name)
        {
            if (_ControlDictionary != null)
            {
                if (_ControlDictionary.ContainsKey(name) && _ControlDictionary[name].Count > 0)
                {
                    return _ControlDictionary[name].Last();
                }
            }
            return null;
        }

        public override void CancelRequests()
        {
            UnSubscribe();
        }
    }
}
