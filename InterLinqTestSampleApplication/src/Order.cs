/*
 * Serializable order that starts with an empty position list, a new random Guid, and a name
 * derived from the MD5 hash of that Guid's bytes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace InterLinq.Test
{
    [Serializable]
    public class Order : IOrder
    {
        #region IOrder Members

        public IList<IOrderPosition> OrderPositions { get; private set; }

        #endregion

        #region IBase Members

        public Guid Id { get; private set; }

        public string Name { get; set; }

        #endregion

        public Order()
        {
            OrderPositions = new List<IOrderPosition>();
            Id = Guid.NewGuid();
            // ASCII decoding turns hash bytes above 127 into '?', so the name is not readable
            // text.
            Name = Encoding.ASCII.GetString(MD5.Create().ComputeHash(Id.ToByteArray()));
        }
    }
}
