/*
 * A Product subtype for manure, adding no members of its own.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Manure : Product
    {
        public Manure(string key) : base(key)
        {
        }
    }
}
