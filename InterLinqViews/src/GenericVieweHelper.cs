using System.Collections.Generic;
using System.Linq;

namespace InterLinq.Views
{
	/// <summary>
	/// Wraps generic views in typed views, whose properties read and write the view by alias.
	/// </summary>
	public static class GenericVieweHelper
	{
		public static View AsTypedView<View> (this GenericView view) where View : TypedView, new()
		{
			return new View ().SetUsedGenericView<View> (view);
		}

		public static IEnumerable<View> AsTypedCollectionOf<View> (this IEnumerable<GenericView> views) where View : TypedView, new()
		{
			return views.Select (view => view.AsTypedView<View> ()).ToArray ();
		}
	}
}
