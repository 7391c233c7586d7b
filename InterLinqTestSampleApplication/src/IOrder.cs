/*
 * An IBase whose order positions are exposed through a list.
 */
using System.Collections.Generic;

namespace InterLinq.Test
{
    public interface IOrder : IBase
    {
        IList<IOrderPosition> OrderPositions { get; }
    }
}
