/*
 * Shows an order's name next to a number worked out by a method supplied at construction. The two
 * classes differ only in the delegate type they take: a named delegate or Func<IOrder, int>. The
 * name reads and writes straight through to the wrapped order.
 */
namespace InterLinq.Test.Views
{
    using System;

    /// <summary>
    /// ComputedNumber is read-only here, so views can derive it in any way.
    /// </summary>
    internal interface IOrderPositionsByOrderStupidSimpleView
    {
        string OrderName { get; set; }
        int ComputedNumber { get;  }
    }

    /// <summary>
    /// Takes an order and returns a count for it.
    /// </summary>
    internal delegate int CalculateOrderPositionCountByOrder(IOrder o);

    internal class OrderPositionsByOrderSimpleView : IOrderPositionsByOrderStupidSimpleView
    {
        IOrder m_order;
        CalculateOrderPositionCountByOrder m_calculateCountMethod;

        public OrderPositionsByOrderSimpleView(IOrder order, CalculateOrderPositionCountByOrder calculateCountMethod)
        {
            m_order = order;
            m_calculateCountMethod = calculateCountMethod;
        }

        public string OrderName
        {
            get { return m_order.Name; }
            set { m_order.Name = value; }
        }

        public int ComputedNumber
        {
            // The method runs again on every read, so each binding refresh repeats the
            // calculation. Nothing is cached.
            get { return m_calculateCountMethod(m_order); }
        }
    }

    internal class OrderPositionsByOrderLinqFunqView : IOrderPositionsByOrderStupidSimpleView
    {
        IOrder m_order;
        Func<IOrder, int> m_calculateCountMethod;

        public OrderPositionsByOrderLinqFunqView(IOrder order, Func<IOrder, int> calculateCountMethod)
        {
            m_order = order;
            m_calculateCountMethod = calculateCountMethod;
        }

        public string OrderName
        {
            get { return m_order.Name; }
            set { m_order.Name = value; }
        }

        public int ComputedNumber
        {
            // Same as the named-delegate view: the Func runs on every read.
            get { return m_calculateCountMethod(m_order); }
        }
    }
}
