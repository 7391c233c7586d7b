/*
 * An order position that keeps its product and count in the base object's named value store via
 * GetValue and SetValue, and gets a new Id from Guid text in both constructors. The IOrderPosition
 * Id is exposed explicitly as a Guid converted to and from that string.
 */
using System;
using System.Linq.Expressions;
using InterLinq.Velrato;
using Solbeno.Services.Interfaces;
using Solbeno.Client.Services.Impl;
using Solbeno.Types;

namespace InterLinq.Test
{
    [Serializable]
	public class InterLinqOrderPosition : SolbenoApplicationObject, IOrderPosition
	{
		public IProduct Product
		{
			get { return GetValue<IProduct>("Product"); }
		    set { SetValue("Product", value); }
		}

		public int Count
		{
            get { return GetValue<int>("Count"); }
			set { SetValue("Count", value); }
		}

		public InterLinqOrderPosition(int count, IProduct product)
		{
			Product = product;
			Count = count;
			Id = Guid.NewGuid().ToString();
		}

		public InterLinqOrderPosition()
		{
			Id = Guid.NewGuid().ToString();
		}

	    #region IOrderPosition Members

	    Guid IOrderPosition.Id
	    {
	        get
	        {
				// The Guid constructor throws FormatException if Id has been set to text that is
				// not in Guid format.
				return new Guid(Id);
	        }
	        set
	        {
	            Id = value.ToString();
	        }
	    }

	    #endregion
    }
}
