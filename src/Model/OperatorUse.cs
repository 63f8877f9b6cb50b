/*
 * Ties one Operator to a Session through Session.Operators.
 */
namespace Brimeto.Ag.FarmModel
{
    public class OperatorUse
    {
        public Operator Operator { get; set; }
    }
}
