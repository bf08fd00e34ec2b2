/*
 * Carries the fired alert to the handlers of an alert-fired event.
 */
namespace LORRIRIA.Chart.Alerts
{
  using System;

  public class AlertEventArgs : EventArgs
  {
    public Alert Alert { get; private set; }

    public AlertEventArgs(Alert alert)
    {
      Alert = alert;
    }
  }
}
