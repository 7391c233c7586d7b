/*
 * An IBase that exposes a read-only decimal price.
 */
namespace InterLinq.Test
{
    public interface IProduct : IBase
    {
        decimal Price { get; }
    }
}
