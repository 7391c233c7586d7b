/*
 * Exposes a joined car-owner row as typed CarName and PersonName properties, each read and written
 * by its string key through TypedView.
 */
using InterLinq.Views;

namespace Client
{
    public class CarsAndtheirOwnerView : TypedView
    {
        public string CarName
        {
            set { SetValue("CarName", value); }

            get { return GetValue<string>("CarName"); }
        }

        public string PersonName
        {
            set { SetValue("PersonName", value); }

            get { return GetValue<string>("PersonName"); }
        }
    }
}
