/*
 * A Product subtype for water, adding no members of its own.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Water : Product
    {
        public Water(string key) : base(key)
        {
        }
    }
}
