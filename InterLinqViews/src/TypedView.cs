/*
 * Wraps an ISolbenoApplicationObject container and forwards value access, Id, commit signals and
 * observer registration to it, so a typed view reads and writes the same data as its container.
 * The container comes from the public constructor or from SetUsedGenericView. With the
 * parameterless constructor it stays null until SetUsedGenericView runs, so forwarding calls made
 * before then throw NullReferenceException. Versioning is not forwarded and returns fixed values.
 */
using System.Collections.Generic;
using Solbeno.Services.Interfaces;
using Velrato.Core.Interfaces;
using System.ComponentModel;
using Utils;


namespace InterLinq.Views
{
	/// <summary>
	/// Basisklasse für View-Klassen auf Entitäten.
	/// Die Klasse leitet vom INotifyPropertyChanged ab.
	/// </summary>
	public class TypedView : ISolbenoApplicationObject, INotifyPropertyChanged, IIdentifiable, IVersionedObject
	{
		/// <summary>
		/// Single backing store for every forwarded member.
		/// </summary>
		private ISolbenoApplicationObject m_dataContainer;

		public GenericView UsedGenericView {
			get {
				// Yields null when the container is not a GenericView, for example any other
				// object passed to the public constructor.
				return this.m_dataContainer as GenericView;
			}
			private set {
				this.m_dataContainer = value;
			}
		}

		public TypedView (ISolbenoApplicationObject dataContainer)
		{
			this.m_dataContainer = dataContainer;
		}

		protected internal TypedView ()
		{
		}

		/// <summary>
		/// Replaces the container and returns this instance cast to View, which is null if this
		/// instance is not a View.
		/// </summary>
		internal View SetUsedGenericView<View> (GenericView view) where View : TypedView
		{
			this.m_dataContainer = view;
			return this as View;
		}

		public KeyValuePair<string,object>[] GetValues ()
		{
			return this.m_dataContainer.GetValues ();
		}

		public IServiceLocatorService AttachedServiceLocatorService {
			get {
				return m_dataContainer.AttachedServiceLocatorService;
			}
		}

		public IDataHandlingStrategy UsedDataHandlingStrategy {
			get {
				return this.m_dataContainer.UsedDataHandlingStrategy;
			}
		}

		public object GetValue (string key)
		{
			return this.m_dataContainer.GetValue (key);
		}

		public T GetValue<T> (string key)
		{
			return this.m_dataContainer.GetValue<T> (key);
		}

		public void SetValue (string key, object value)
		{
			this.m_dataContainer.SetValue (key, value);
		}

		public void SignalIsCommited ()
		{
			this.m_dataContainer.SignalIsCommited ();
		}

		public void RegisterSetValueObserver (IAppliedChangesOnObjectsCollectorService callback)
		{
			this.m_dataContainer.RegisterSetValueObserver (callback);
		}

		public void DeRegisterSetValueObserver (IAppliedChangesOnObjectsCollectorService callback)
		{
			this.m_dataContainer.DeRegisterSetValueObserver (callback);
		}

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public string Id {
			get {
				return m_dataContainer.Id;
			}
			set {
				m_dataContainer.Id = value;
			}
		}

    /// <summary>
    /// The version is always 0, and CurrentVersionMatchs returns true for any argument.
    /// </summary>
    public object GetVersion() {
      return 0;
    }

    public bool CurrentVersionMatchs(object previousVersion) {
      return true;
    }

    public object IncreaseVersion() {
      return 0;
    }

    /// <summary>
    /// Discards its argument, so the version stays 0.
    /// </summary>
    public void SetVersion(object o) {
    }
	}
}
