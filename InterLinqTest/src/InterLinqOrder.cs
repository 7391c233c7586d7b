using System;
using System.Collections.Generic;
using Solbeno.Services.Interfaces;

namespace InterLinq.Test
{
    /// <summary>
    /// Its values are kept through GetValue and SetValue under the property names rather than in
    /// fields; the positions are a plain list, which a client turns into an observable one.
    /// </summary>
    [Serializable]
	public class InterLinqOrder : SolbenoApplicationObject, IOrder
	{
		public string Name
		{
			get { return GetValue<string>("Name"); }
			set { SetValue("Name", value); }
		}

		public IList<IOrderPosition> OrderPositions
		{
			get { return GetValue<IList<IOrderPosition>>("OrderPositions"); }
		}

		public InterLinqOrder()
		{
			SetValue("OrderPositions", new List<IOrderPosition>());
			Id = Guid.NewGuid().ToString();
		}

	    #region IBase Members

	    Guid IBase.Id
	    {
	        get { return new Guid(Id); }
	    }

	    #endregion
    }
}
