/*
 * Data contract with no members of its own; the MsgType stamped from Type is the only content it
 * adds.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.UserServer.Income
{
    [DataContract]
    public class ForceDisconnect : Message
    {
        public static string Type
        {
            get
            {
                return "ForceDisconnect";
            }
        }

        public ForceDisconnect()
        {
            MsgType = Type;
        }
    }
}
