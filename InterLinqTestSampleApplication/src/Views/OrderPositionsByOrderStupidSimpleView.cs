/*
 * Holds an order with a number fixed when the view is built. Only the order name follows later
 * changes.
 */
namespace InterLinq.Test.Views
{
    internal class OrderPositionsByOrderStupidSimpleView : IOrderPositionsByOrderStupidSimpleView
    {
        IOrder m_order;

        public OrderPositionsByOrderStupidSimpleView(IOrder order, int orderPositionCount)
        {
            m_order = order;
            // The count is copied once and never recalculated, even if the order's positions
            // change.
            ComputedNumber = orderPositionCount;
        }

        public string OrderName
        {
            get { return m_order.Name; }
            set { m_order.Name = value; }
        }

        public int ComputedNumber
        {
            get; 
            private set;
        }
    }
}
