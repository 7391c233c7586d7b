/*
 * A product with a name and a price. Changing the name raises PropertyChanged and also the
 * separate NameChanged event that SumByOrderPositionsView listens to. The price is set only in the
 * constructor.
 */
using System;
using System.ComponentModel;

namespace InterLinq.Test
{
    [Serializable]
    public class WPFProduct : INotifyPropertyChanged, IProduct
    {
        private string m_name;
        private decimal m_price;

        #region IProduct Members

        public virtual Guid Id { get; set; }

        /// <summary>
        /// Raised after PropertyChanged on every Name set, even when the value does not change.
        /// </summary>
        public virtual event EventHandler NameChanged;

        public virtual string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
                // This runs after PropertyChanged, so NameChanged listeners read the new name.
                if (NameChanged != null)
                {
                    NameChanged(this, EventArgs.Empty);
                }
                
            }
        }

        public virtual decimal Price
        {
            get
            {
                return m_price;
            }
            // The setter is private, so the price can only come from the two-argument constructor.
            private set
            {
                m_price = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Price"));
                }
                
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public WPFProduct(string name, decimal price)
        {
            Name = name;
            Price = price;
        }

        /// <summary>
        /// Leaves the name null and the price zero.
        /// </summary>
        public WPFProduct()
        {
        }
    }
}
