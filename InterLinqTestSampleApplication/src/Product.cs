/*
 * Internal serializable product whose price is fixed at construction, while name and Id stay
 * settable. Each instance gets a new random Guid.
 */
using System;

namespace InterLinq.Test
{
    [Serializable]
    class Product : IProduct
    {
        #region IBase Members

        public string Name { get; set; }

        public Guid Id { get; set; }

        #endregion

        #region IProduct Members

        public decimal Price { get; private set; }

        #endregion

        public Product(string name, decimal price)
        {
            Name = name;
            Price = price;
            Id = Guid.NewGuid();
        }
    }
}
