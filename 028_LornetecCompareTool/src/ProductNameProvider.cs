/*
 * Supplies a fixed product name through IProductNameProvider.
 */
using Lornetec.CompareTool.Licensing;


namespace Lornetec.CompareTool
{
    public class ProductNameProvider : IProductNameProvider
    {
        public string ProductName => "ElraVan";
    }
}
