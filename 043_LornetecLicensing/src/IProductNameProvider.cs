/*
 * Declares a read-only property giving the product name.
 */
namespace Lornetec.Licensing
{
    public interface IProductNameProvider
    {
        string ProductName { get; }
    }
}
