/*
 * An order position holding a product and a count. Setting either one raises PropertyChanged. A
 * count change also raises CountChanged, which SumByOrderPositionsView uses to refresh its total.
 * Id is a plain property with no notification.
 */
namespace InterLinq.Test
{
    using System.ComponentModel;
    using System;

    [Serializable]
    public class WPFOrderPosition : INotifyPropertyChanged, IOrderPosition
    {
        private IProduct m_product;
        private int m_count;

        /// <summary>
        /// Raised after PropertyChanged on every Count set, even when the value does not change.
        /// </summary>
        public virtual event EventHandler CountChanged;

        #region IOrderPosition Members

        public virtual Guid Id { get; set; }

        public virtual IProduct Product
        {
            get
            {
                return m_product;
            }
            set
            {
                m_product = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Product"));
                }
            }
        }

        public virtual int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                m_count = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Count"));
                }
                // This runs after PropertyChanged, so listeners of both see the new count.
                if (CountChanged != null)
                {
                    CountChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public WPFOrderPosition(int count, IProduct product)
        {
            // Product is set before Count, so CountChanged listeners already find the product.
            Product = product;
            Count = count;
        }

        /// <summary>
        /// Leaves the product null and the count zero until they are set.
        /// </summary>
        public WPFOrderPosition()
        {
        }
    }
}
