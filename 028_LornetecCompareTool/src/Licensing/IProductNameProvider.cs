/*
 * Exposes a read-only product name for the licensing code to use.
 */
namespace Lornetec.CompareTool.Licensing;

public interface IProductNameProvider
{
    string ProductName { get; }
}
