using Solbeno.Services.Interfaces;

namespace Solbeno.Services.Impl
{
    /// <summary>
    /// Stores list values as lists that report their changes, made by the
    /// <see cref="IObservableCollectionCreatorService"/> with the object as their parent.
    /// </summary>
    public class LazyLoadingDataHandlingStrategy<T> : StandardDataHandlingStrategy where T : SolbenoApplicationObject
    {
        private readonly IObservableCollectionCreatorService m_observableCollectionCreatorService;

        public LazyLoadingDataHandlingStrategy(T obj, IObservableCollectionCreatorService observableCollectionCreatorService)
            : base(obj)
        {
            m_observableCollectionCreatorService = observableCollectionCreatorService;
        }

        public override void SetValue(string key, object value)
        {
            base.SetValue(key, m_observableCollectionCreatorService.ConvertToObservableCollection(value, m_object, key));
        }
    }
}
