/*
 * Gives LINQ access to orders and products by asking the query handler passed to the constructor
 * for each typed table; the context keeps no data itself.
 */
using System.Linq;
using InterLinq.Client;

namespace InterLinq.Test.DH
{
	public class SampleDataContext : ClientContext
	{
		public IQueryable<IOrder> Orders
		{
			get
			{
				return QueryHandler.GetTable<IOrder>();
			}
		}

		public IQueryable<IProduct> Products
		{
			get
			{
				return QueryHandler.GetTable<IProduct>();
			}
		}

		public SampleDataContext(IQueryHandler queryHandler)
		{
			QueryHandler = queryHandler;
		}
	}
}
