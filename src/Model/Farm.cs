/*
 * A keyed farm that can link to the Client owning it.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Farm : BaseObject
    {
        public Farm(string key) : base(key)
        {
        }

        public Client Client { get; set; }
    }
}
