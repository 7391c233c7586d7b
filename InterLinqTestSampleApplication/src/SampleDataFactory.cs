/*
 * Builds in-memory sample sets of products, orders and order positions for tests. The variants
 * differ in the concrete entity classes and in whether counts are random or fixed. Every method
 * returns a dictionary keyed by the interface type (IOrder, IProduct and, for the InterLinq
 * variants, IOrderPosition), whose value is a List of that interface. Products are created first,
 * so every position references an instance held in the returned product list.
 */
using System;
using System.Collections.Generic;

namespace InterLinq.Test
{
    public class SampleDataFactory
    {
        /// <summary>
        /// Creates 10 to 199 products and 2 to 29 orders of the plain entity classes, because
        /// Random.Next excludes its upper bound. Each order gets 0 to 49 positions with counts 0 to
        /// 99, each pointing at a random product from the same list. Products can therefore be
        /// shared or unused, and positions are not returned separately.
        /// </summary>
        public static Dictionary<Type, System.Collections.IList> CreateOrdersWithContent()
        {            
            // Seeding from the current millisecond allows only 1000 seeds, and two calls within
            // the same millisecond produce identical data. The other random factories seed the
            // same way.
            Random rand = new Random(DateTime.Now.Millisecond);            
            int countOfProducts = rand.Next(10, 200);
            int countOfOrders = rand.Next(2, 30);

            //create products
            List<IProduct> products = new List<IProduct>();
            for (int i = 0; i < countOfProducts; i++)
            {
                // Price is a random multiple of 0.50 from 0 to 49.50. NextDouble times 100 is
                // truncated to 0..99, divided by 100 as decimal, then multiplied by 50. For
                // example, 0.4567 gives 45.67, then 45, then 0.45, then 22.50.
                products.Add(
            
                    new Product("Product: " + i, (decimal)(int)(rand.NextDouble() * 100.0) / 100 * 50)
                    );

            }

            List<IOrder> ordersList = new List<IOrder>();
            for (int i = 0; i < countOfOrders; i++)
            {
                Order o = new Order();
                int countOfOrderPositions = rand.Next(0, 50);
                for (int j = 0; j < countOfOrderPositions; j++)
                {
                    // Random.Next(0, Count) picks an index from 0 to Count-1. With an empty list
                    // it returns 0 and the indexer throws, which cannot happen here because at
                    // least 10 products exist.
                    o.OrderPositions.Add(
                        new OrderPosition(rand.Next(0, 100), products[rand.Next(0, products.Count)]));
                }

                ordersList.Add(o);
            }



            return new Dictionary<Type, System.Collections.IList>() {
                { typeof(IOrder), ordersList },
                { typeof(IProduct), products },
            };

        }

        /// <summary>
        /// Uses a product range of 10 to 99; the order and position ranges are those of the
        /// overload.
        /// </summary>
        internal static Dictionary<Type, System.Collections.IList> CreateWPFOrdersWithContent()
        {
            return CreateWPFOrdersWithContent(10, 100);            
        }

        /// <summary>
        /// Same scheme with the WPF classes and a product count in [countProductsFrom,
        /// countProductsTo). Random.Next throws if from exceeds to. If zero products result, any
        /// order that draws a position throws when indexing the empty list.
        /// </summary>
        internal static Dictionary<Type, System.Collections.IList> CreateWPFOrdersWithContent(int countProductsFrom, int countProductsTo)
        {
            Random rand = new Random(DateTime.Now.Millisecond);
            int countOfProducts = rand.Next(countProductsFrom, countProductsTo);
            int countOfOrders = rand.Next(2, 30);

            //create products
            List<IProduct> products = new List<IProduct>();
            for (int i = 0; i < countOfProducts; i++)
            {
                products.Add(

                    new WPFProduct("Product: " + i, (decimal)(int)(rand.NextDouble() * 100.0) / 100 * 50)
                    );

            }

            List<IOrder> ordersList = new List<IOrder>();
            for (int i = 0; i < countOfOrders; i++)
            {
                WPFOrder o = new WPFOrder();
                int countOfOrderPositions = rand.Next(0, 50);
                for (int j = 0; j < countOfOrderPositions; j++)
                {
                    o.OrderPositions.Add(
                        new WPFOrderPosition(rand.Next(0, 100), products[rand.Next(0, products.Count)]));
                }

                ordersList.Add(o);
            }



            return new Dictionary<Type, System.Collections.IList>() {
                { typeof(IOrder), ordersList },
                { typeof(IProduct), products },
            };

        }

        /// <summary>
        /// Deterministic minimal set: one product priced 20, and one order with one position of
        /// count 50. That position instance is added both to the order and to the flat
        /// IOrderPosition list.
        /// </summary>
        public static Dictionary<Type, System.Collections.IList> CreateInterLinqOrdersWithContentSmall()
        {
            //create products
            List<IProduct> products = new List<IProduct>();
            List<IOrderPosition> orderpositions = new List<IOrderPosition>();
            for (int i = 0; i < 1; i++)
            {
                products.Add(
                    new InterLinqProduct("Product: " + i,  20M )
                    );
            }

            List<IOrder> ordersList = new List<IOrder>();
            for (int i = 0; i < 1; i++)
            {
                InterLinqOrder o = new InterLinqOrder();
                int countOfOrderPositions = 1;
                for (int j = 0; j < countOfOrderPositions; j++)
                {
                    InterLinqOrderPosition pos = new InterLinqOrderPosition(50, products[0]);
                    o.OrderPositions.Add(pos);
                    orderpositions.Add(pos);
                }

                ordersList.Add(o);
            }



            return new Dictionary<Type, System.Collections.IList>() {
                { typeof(IOrder), ordersList },
                { typeof(IProduct), products },
                { typeof(IOrderPosition), orderpositions}
            };

        }

        /// <summary>
        /// Random InterLinq set that names each order "Order: i" and also returns a flat position
        /// list. That list holds the same instances as the orders, order by order, so its length is
        /// the sum of all position counts.
        /// </summary>
        public static Dictionary<Type, System.Collections.IList> CreateInterLinqOrdersWithContent(int countProductsFrom, int countProductsTo)
        {
            Random rand = new Random(DateTime.Now.Millisecond);
            int countOfProducts = rand.Next(countProductsFrom, countProductsTo);
            int countOfOrders = rand.Next(2, 30);

            //create products
            List<IProduct> products = new List<IProduct>();
            List<IOrderPosition> orderpositions = new List<IOrderPosition>();
            for (int i = 0; i < countOfProducts; i++)
            {
                products.Add(
                    new InterLinqProduct("Product: " + i, 
                        (decimal)(int)(rand.NextDouble() * 100.0) / 100 * 50)
                    );
            }

            List<IOrder> ordersList = new List<IOrder>();
            for (int i = 0; i < countOfOrders; i++)
            {
                InterLinqOrder o = new InterLinqOrder();
                o.Name = "Order: " + i;

                // At least one position: the tracker tests edit and remove the first order's first one.
                int countOfOrderPositions = rand.Next(1, 50);
                for (int j = 0; j < countOfOrderPositions; j++)
                {
                    InterLinqOrderPosition pos = new InterLinqOrderPosition(rand.Next(0, 100), products[rand.Next(0, products.Count)]);
                    o.OrderPositions.Add(pos);
                    orderpositions.Add(pos);
                }

                ordersList.Add(o);
            }

            return new Dictionary<Type, System.Collections.IList>() {
                { typeof(IOrder), ordersList },
                { typeof(IProduct), products },
                { typeof(IOrderPosition), orderpositions}
            };

        }

        /// <summary>
        /// Uses a product range of 10 to 199, matching CreateOrdersWithContent.
        /// </summary>
        public static Dictionary<Type, System.Collections.IList> CreateLinqToSQLOrdersWithContent()
        {
            return CreateLinqToSQLOrdersWithContent(10, 200);
        }

        /// <summary>
        /// DH.SQL variant that sets Ids through initializers and adds positions via
        /// AddOrderPositions. Orders get 2 to 49 positions and are named "Order:i" without a space,
        /// and no position list is returned.
        /// </summary>
        public static Dictionary<Type, System.Collections.IList> CreateLinqToSQLOrdersWithContent(int countProductsFrom, int countProductsTo)
        {
            Random rand = new Random(DateTime.Now.Millisecond);
            int countOfProducts = rand.Next(countProductsFrom, countProductsTo);
            int countOfOrders = rand.Next(2, 30);

            //create products
            List<IProduct> products = new List<IProduct>();
            for (int i = 0; i < countOfProducts; i++)
            {
                products.Add(

                    new DH.SQL.Product()
                    {
                        Id = Guid.NewGuid(),
                        Name = "Product: " + i,
                        Price = (decimal)(int)(rand.NextDouble() * 100.0) / 100 * 50
                    }
                    );

            }

            List<IOrder> ordersList = new List<IOrder>();
            for (int i = 0; i < countOfOrders; i++)
            {
                DH.SQL.Order o = new DH.SQL.Order()
                {
                    Name = "Order:" + i,
                    Id = Guid.NewGuid()
                };

                int countOfOrderPositions = rand.Next(2, 50);
                for (int j = 0; j < countOfOrderPositions; j++)
                {
                    // The as-cast always yields the instance, since every element of products is a
                    // DH.SQL.Product created above.
                    o.AddOrderPositions(new DH.SQL.OrderPosition()
                        {
                            Id = Guid.NewGuid(),
                            Count = rand.Next(0, 100),
                            Product = products[rand.Next(0, products.Count)] as DH.SQL.Product

                        });
                }

                ordersList.Add(o);
            }

            return new Dictionary<Type, System.Collections.IList>() {
                { typeof(IOrder), ordersList },
                { typeof(IProduct), products },
            };

        }

        /// <summary>
        /// Fixed WPF set: one product priced 10 shared by two orders, with position counts 1 and 2.
        /// </summary>
        internal static Dictionary<Type, System.Collections.IList> CreateWPFOrdersWithContentSmall()
        {
            WPFProduct product1 = new WPFProduct("Prod", 10);
            
            IOrder order1 = new WPFOrder()
            {
                Name = "Order1",                
            };
            order1.OrderPositions.Add(new WPFOrderPosition(1, product1));

            IOrder order2 = new WPFOrder()
            {
                Name = "Order2",
            };
            order2.OrderPositions.Add(new WPFOrderPosition(2, product1));

            return new Dictionary<Type, System.Collections.IList> {
                { typeof(IOrder), new List<IOrder>(new[] { order1, order2 }) },
                { typeof(IProduct), new List<IProduct>(new[] { product1 }) }
            };
        }
    }
}
