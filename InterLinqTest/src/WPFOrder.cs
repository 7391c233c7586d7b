/*
 * Serializable order with an Id, a Name and a list of positions, which raises PropertyChanged when
 * Id or Name is set. The constructor fills in all three.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace InterLinq.Test
{
#pragma warning disable

    [Serializable()]
    public class WPFOrder : INotifyPropertyChanged, IOrder
    {
        #region Constructor

        public WPFOrder()
        {
            OrderPositions = new List<IOrderPosition>();
            // No handler can be attached during construction, so setting Id and Name here raises
            // no event.
            Id = Guid.NewGuid();
            // Name comes from the 16-byte MD5 hash of the Guid, decoded as ASCII, so it may hold
            // control characters and '?' for bytes above 127.
            Name = Encoding.ASCII.GetString(System.Security.Cryptography.MD5.Create().ComputeHash(Id.ToByteArray()));
        }

        #endregion

        #region private fields

        private Guid m_id;
        private string m_name;

        #endregion

        #region IOrder Member

        /// <summary>
        /// Callers can change the list's contents but cannot replace the list.
        /// </summary>
        public virtual IList<IOrderPosition> OrderPositions { get; private set; }

        #endregion

        #region INotifyPropertyChanged Member

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public Property

        public virtual Guid Id
        {
            get { return m_id; }
            private set
            {
                m_id = value;
                // The event is null while nobody subscribes, and invoking it then would throw.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Id"));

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
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        #endregion
    }

    #pragma warning restore
}
