using System;

namespace LORRIRIA.Interfaces.CloudEntities
{
  /// <summary>Describes an item kept in the user's cloud storage.</summary>
  public class CloudDescriptor
  {
    public string ID { get; set; }

    public string Name { get; set; }

    public string Extension { get; set; }

    public DateTime UploadDate { get; set; }

    public ItemType ItemType { get; set; }

    /// <summary>Gets or sets the serialized content to upload.</summary>
    public string Buffer { get; set; }
  }
}
