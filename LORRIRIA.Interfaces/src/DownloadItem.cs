namespace LORRIRIA.Interfaces
{
  /// <summary>A file offered for download by the user server.</summary>
  public class DownloadItem
  {
    public string Name { get; set; }

    public string URL { get; set; }
  }
}
