/*
 * Serializable request carrying the two doubles that MultiplyRequestHandler multiplies; each
 * property just wraps its own private field.
 */
using Velrato.Core.Interfaces;

namespace Shared.Handler
{
    [System.Serializable()]
    public class MultiplyRequest : IRequest
    {
        #region [ fields ]

        private double a;
        private double b;

        #endregion

        #region [ properties ]

        public double Number1 { get { return a; } set { a = value; } }
        public double Number2 { get { return b; } set { b = value; } }

        #endregion
    }
}
