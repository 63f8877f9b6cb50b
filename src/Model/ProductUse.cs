/*
 * Ties one Product to a Session through Session.Products.
 */
namespace Brimeto.Ag.FarmModel
{
    public class ProductUse
    {
        public Product Product { get; set; }
    }
}
