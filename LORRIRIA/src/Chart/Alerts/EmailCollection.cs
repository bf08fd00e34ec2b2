/*
 * A string list that data contract serialization names EmailList, with items named EmailItem.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [CollectionDataContract(Name = "EmailList", ItemName = "EmailItem")]
    public class EmailCollection : Collection<String>
    {
    }
}
