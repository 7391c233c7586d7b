namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// Reads and stores the values of the object as they are.
    /// </summary>
    public class StandardDataHandlingStrategy : IDataHandlingStrategy
    {
        protected readonly SolbenoApplicationObject m_object;

        public StandardDataHandlingStrategy(ISolbenoApplicationObject obj)
        {
            m_object = obj as SolbenoApplicationObject;
        }

        public virtual object GetValue(string key)
        {
            return m_object.GetStoredValue(key);
        }

        public virtual void SetValue(string key, object value)
        {
            m_object.SetStoredValue(key, value);
        }
    }
}
