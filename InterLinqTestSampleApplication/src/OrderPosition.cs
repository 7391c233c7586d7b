/*
 * Serializable order line that pairs a product with a count. The constructor stores both unchecked
 * and assigns a new random Guid, which stays publicly settable.
 */
using System;

namespace InterLinq.Test
{
    [Serializable]
    public class OrderPosition : IOrderPosition
    {
        #region IOrderPosition Members

        public IProduct Product { get; set; }

        public int Count { get; set; }

        public Guid Id { get; set; }

        #endregion

        public OrderPosition(int count, IProduct product)
        {
            Product = product;
            Count = count;
            Id = Guid.NewGuid();
        }
    }
}
