using System;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.Cloud
{
    /// <summary>
    /// An item kept in the user's cloud, as listed by wndCloudItems.
    /// </summary>
    public class CloudItemViewModel
    {
        public CloudItemViewModel(CloudDescriptor descriptor)
        {
            ID = descriptor.ID;
            Name = descriptor.Name;
            UploadDate = descriptor.UploadDate;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public DateTime UploadDate { get; private set; }
    }
}
