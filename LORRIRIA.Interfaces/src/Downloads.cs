using System.Collections.ObjectModel;

namespace LORRIRIA.Interfaces
{
  /// <summary>A download root and its folders.</summary>
  public class Downloads
  {
    public string Name { get; set; }

    public ObservableCollection<Folder> Folders { get; set; }
  }
}
