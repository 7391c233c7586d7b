/*
 * An order with a fixed random Guid, a name, and a list of positions. Changes to Id and Name raise
 * PropertyChanged.
 */
namespace InterLinq.Test
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    [Serializable]
    public class WPFOrder : INotifyPropertyChanged, IOrder
    {
        private Guid m_id;
        private string m_name;
        
        /// <summary>
        /// Starts as an empty list in the constructor. Only this class can replace the list, but
        /// callers can add to it.
        /// </summary>
        public virtual IList<IOrderPosition> OrderPositions
        {
            get;
            private set;
        }

        public virtual Guid Id
        {
            get
            {
                return m_id;
            }
            private set
            {
                m_id = value;
                // The constructor sets this before anyone can subscribe, so the event is not
                // raised then.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Id"));
                }
                
            }
        }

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
                
            }
        }

        public WPFOrder()
        {
            OrderPositions = new List<IOrderPosition>();
            Id = Guid.NewGuid();
            // Each of the 16 MD5 bytes of the Id becomes one character. ASCII decoding turns bytes
            // above 127 into '?', so the name is 16 characters long.
            Name = Encoding.ASCII.GetString(MD5.Create().ComputeHash(Id.ToByteArray()));
        }

        #region INotifyPropertyChanged Members

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
