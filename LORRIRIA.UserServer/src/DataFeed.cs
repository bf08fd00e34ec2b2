/*
 * Data contract carrying a feed's numeric identifier and display name.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer
{
   [DataContract]
   public class DataFeed
    {
       [DataMember]
       public int Id { get; set; }

       [DataMember]
       public string Name { get; set; }
    }
}
