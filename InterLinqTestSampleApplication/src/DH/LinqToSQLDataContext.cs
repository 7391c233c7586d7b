/*
 * A LINQ to SQL context opened with the given connection that exposes only the Product table.
 * Order and OrderPosition carry no mapping attributes and live only in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace InterLinq.Test.DH
{
    /// <summary>
    /// LINQ to SQL context over a database holding the sample products.
    /// </summary>
    public class LinqToSQLDataContext : DataContext
    {
        public LinqToSQLDataContext(string connection)
            : base(connection)
        {
        }

        public Table<SQL.Product> Products
        {
            // GetTable hands out the context's table for SQL.Product, whose Guid Id column is the
            // primary key.
            get { return GetTable<SQL.Product>(); }
        }
    }
}

namespace InterLinq.Test.DH.SQL
{
    [Table(Name = "Product")]
    public class Product : IProduct
    {
        [Column(IsPrimaryKey = true)]
        public Guid Id { get; set; }

        [Column]
        public string Name { get; set; }

        [Column]
        public decimal Price { get; set; }
    }

    public class Order : IOrder
    {
        private readonly List<IOrderPosition> m_orderPositions = new List<IOrderPosition>();

        public Guid Id { get; set; }

        public string Name { get; set; }

        public IList<IOrderPosition> OrderPositions
        {
            // The internal list itself is returned, so callers can add or remove positions through
            // it as well as through AddOrderPositions.
            get { return m_orderPositions; }
        }

        public void AddOrderPositions(OrderPosition orderPosition)
        {
            m_orderPositions.Add(orderPosition);
        }
    }

    public class OrderPosition : IOrderPosition
    {
        public Guid Id { get; set; }

        public int Count { get; set; }

        public IProduct Product { get; set; }
    }
}
