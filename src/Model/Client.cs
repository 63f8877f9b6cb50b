/*
 * A client entity holding only the key and members it inherits from BaseObject.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Client : BaseObject
    {
        public Client(string key) : base(key)
        {
        }
    }
}
