/*
 * A key paired with a collected value of any type, for service statistics.
 */
namespace Velrato.Services
{
    public class ServiceStatisticEntry
    {
        public ServiceStatisticEntry()
        {
        }

        public bool IsNumericEntry
        {
            get
            {
                // Only a boxed double counts as numeric, so an int value gives false.
                return CollectedValue is double;
            }
        }

        public object CollectedValue
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }
    }
}
