/*
 * A serializable product whose Name and Price are kept through GetValue and SetValue under the
 * property names rather than in fields; both constructors give it a new Guid string as Id.
 */
using System;
using Solbeno.Services.Interfaces;

namespace InterLinq.Test
{
    [Serializable]
	public class InterLinqProduct : SolbenoApplicationObject, IProduct
	{
		public string Name
		{
			get { return GetValue<string>("Name"); }
			set { SetValue("Name", value); }
		}

		public decimal Price
		{
			get { return GetValue<decimal>("Price"); }
			set { SetValue("Price", value); }
		}

		public InterLinqProduct(string name, decimal price)
		{
			Name = name;
			Price = price;
			Id = Guid.NewGuid().ToString();
		}

		public InterLinqProduct()
		{
			Id = Guid.NewGuid().ToString();
		}

	    #region IBase Members

	    /// <summary>
	    /// Parses the string Id back into the Guid that IBase asks for.
	    /// </summary>
	    Guid IBase.Id
	    {
	        get { return new Guid(Id); }
	    }

	    #endregion
    }
}
