using System;
using System.Collections.Generic;
using System.Linq;
using Solbeno.Services.Interfaces;
using Velrato.Core.Interfaces;
using Utils;

namespace InterLinq.Views
{
	/// <summary>
	/// Shows fields of one or more source objects under aliases and writes through to them.
	/// The view holds no data of its own: every value is read from and written to its sources.
	/// A field of a source that is not an ISolbenoApplicationObject is read-only, since its
	/// changes could not be tracked; AsReadOnly makes every field read-only.
	/// </summary>
	[Serializable]
	public class GenericView : ISolbenoApplicationObject, IIdentifiable
	{
		private List<InternalData> m_internalData = new List<InternalData> ();
		private bool m_isReadOnly;

		[NonSerialized]
		private IServiceLocatorService m_attachedServiceLocatorService;

		public GenericView ()
		{
			this.Id = Guid.NewGuid ().ToString ();
		}

		public GenericView (params InternalData[] internalData) : this ()
		{
			this.m_internalData.AddRange (internalData);
		}

		public string Id { get; set; }

		public IServiceLocatorService AttachedServiceLocatorService {
			get {
				return this.m_attachedServiceLocatorService;
			}
			set {
				this.m_attachedServiceLocatorService = value;
			}
		}

		/// <summary>
		/// A view keeps no values of its own, so it has no strategy; its sources have theirs.
		/// </summary>
		public IDataHandlingStrategy UsedDataHandlingStrategy {
			get {
				return null;
			}
		}

		/// <summary>
		/// Shows the given fields of source ("Field as Alias") in this view.
		/// </summary>
		public void AddEntryFromDatasourceToView (object source, params string[] fieldDefinitions)
		{
			this.m_internalData.Add (new InternalData (source, fieldDefinitions));
		}

		/// <summary>
		/// Makes this view refuse every SetValue; returns the view itself, so it can close a projection.
		/// </summary>
		public GenericView AsReadOnly ()
		{
			this.m_isReadOnly = true;
			return this;
		}

		public bool GetIsReadOnly (string key)
		{
			return this.m_isReadOnly || !(this.GetInternalData (key).Source is ISolbenoApplicationObject);
		}

		public object GetValue (string key)
		{
			return this.GetInternalData (key).GetValue (key);
		}

		public T GetValue<T> (string key)
		{
			return (T)this.GetValue (key);
		}

		public void SetValue (string key, object value)
		{
			if (this.GetIsReadOnly (key)) {
				throw new NotSupportedException ("The field " + key + " of this view is read-only.");
			}
			this.GetInternalData (key).SetValue (key, value);
		}

		public KeyValuePair<string, object>[] GetValues ()
		{
			return (from data in this.m_internalData
			        from alias in data.Aliases
			        select new KeyValuePair<string, object> (alias, data.GetValue (alias))).ToArray ();
		}

		public void SignalIsCommited ()
		{
			foreach (ISolbenoApplicationObject source in this.GetSolbenoSources ()) {
				source.SignalIsCommited ();
			}
		}

		/// <summary>
		/// The changes made through the view are changes of its sources, so their observers are the
		/// view's observers.
		/// </summary>
		public void RegisterSetValueObserver (IAppliedChangesOnObjectsCollectorService callback)
		{
			foreach (ISolbenoApplicationObject source in this.GetSolbenoSources ()) {
				source.RegisterSetValueObserver (callback);
			}
		}

		public void DeRegisterSetValueObserver (IAppliedChangesOnObjectsCollectorService callback)
		{
			foreach (ISolbenoApplicationObject source in this.GetSolbenoSources ()) {
				source.DeRegisterSetValueObserver (callback);
			}
		}

		/// <summary>
		/// A view has no version of its own (its sources have theirs): it stays 0 and every
		/// previous version matches.
		/// </summary>
		public object GetVersion ()
		{
			return 0;
		}

		public bool CurrentVersionMatchs (object previousVersion)
		{
			return true;
		}

		public object IncreaseVersion ()
		{
			return 0;
		}

		public void SetVersion (object o)
		{
		}

		private InternalData GetInternalData (string key)
		{
			return this.m_internalData.First (data => data.ContainsAlias (key));
		}

		private IEnumerable<ISolbenoApplicationObject> GetSolbenoSources ()
		{
			return this.m_internalData.Select (data => data.Source).OfType<ISolbenoApplicationObject> ().Distinct ();
		}
	}
}
