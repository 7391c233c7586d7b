using System;

namespace InterLinq.Test
{
    /// <summary>
    /// A count of one product within an order.
    /// </summary>
    public interface IOrderPosition
    {
        IProduct Product { get; set; }

        int Count { get; set; }

        Guid Id { get; set; }
    }
}
