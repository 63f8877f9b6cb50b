/*
 * Ties one Implement to a Session through Session.Implements.
 */
namespace Brimeto.Ag.FarmModel
{
    public class ImplementUse
    {
        public Implement Implement { get; set; }
    }
}
