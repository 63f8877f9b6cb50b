/*
 * A keyed operator; the writer files each operator under Users, named after the operator's Name.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Operator : BaseObject
    {
        public Operator(string key) : base(key)
        {
        }
    }
}
