/*
 * A Product subtype for fertilizers, adding no members of its own.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Fertilizer : Product
    {
        public Fertilizer(string key) : base(key)
        {
        }
    }
}
