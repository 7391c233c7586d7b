/*
 * Wraps an order position for display with its product name, unit price, count and a total from a
 * supplied method. When the position is a WPFOrderPosition, a count change raises PropertyChanged
 * for TotalPrice. When the product is a WPFProduct, a name change raises it for ProductName. Other
 * implementations produce no notifications.
 */
namespace InterLinq.Test.Views
{
    using System.ComponentModel;
    using System;

    public class SumByOrderPositionsView : INotifyPropertyChanged
    {
        public IOrderPosition m_orderPosition;
        Func<IOrderPosition, decimal> m_calculateSummandMethod;

        public SumByOrderPositionsView(IOrderPosition orderPosition, Func<IOrderPosition, decimal> calculateSummandMethod)
        {

            m_orderPosition = orderPosition;
            m_calculateSummandMethod = calculateSummandMethod;

            // orderPosition must not be null, because the next check reads its Product. A null
            // product just skips that subscription.
            if (orderPosition as WPFOrderPosition != null) 
            {
                (orderPosition as WPFOrderPosition).CountChanged += CountHasChanged;
            }

            if (orderPosition.Product as WPFProduct != null) 
            {
                (orderPosition.Product as WPFProduct).NameChanged += NameHasChanged;
            }
        }

        public string ProductName
        {
            get { return m_orderPosition.Product.Name; }
            set { m_orderPosition.Product.Name = value; }
        }

        public decimal TotalPrice
        {
            // Computed on each read from the current count and price, so raising the event is
            // enough to refresh it.
            get { return m_calculateSummandMethod(m_orderPosition); }
        }

        public decimal Price
        {
            get { return m_orderPosition.Product.Price; }
        }

        public int Count
        {
            get { return m_orderPosition.Count; }
            set { m_orderPosition.Count = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void CountHasChanged(object sender, EventArgs e)
        {
            // With no listeners, the change is dropped silently.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("TotalPrice"));
            }
        }

        void NameHasChanged(object sender, EventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ProductName"));
            }
        }
    }
    
}
