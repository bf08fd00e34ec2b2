using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Shared by the alert containers of one chart, so an alert name is checked against the alerts
    /// of all of them.
    /// </summary>
    public class CommonValidator
    {
        private readonly List<IAlertContainer> _containers = new List<IAlertContainer>();

        public void AddContainer(IAlertContainer container)
        {
            if (!_containers.Contains(container))
                _containers.Add(container);
        }

        /// <summary>
        /// A new set on every call, so a caller may change it freely.
        /// </summary>
        public HashSet<string> GetExisitingAlertNames()
        {
            return new HashSet<string>(_containers.SelectMany(container => container.Alerts).Select(alert => alert.Name));
        }
    }
}
