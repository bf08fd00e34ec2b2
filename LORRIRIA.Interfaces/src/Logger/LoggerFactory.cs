using NLog;

namespace LORRIRIA.Interfaces.Logger
{
  /// <summary>Hands out the NLog loggers of the lower assemblies.</summary>
  public static class LoggerFactory
  {
    private static readonly NLog.Logger _default = LogManager.GetLogger("Default");

    public static NLog.Logger Default
    {
      get { return _default; }
    }
  }
}
