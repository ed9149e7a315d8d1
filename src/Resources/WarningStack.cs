/*
 * Holds one string, exposed through MyProperty, on a ModelBase-derived object.
 */
using medicine.MVVM.Model;

namespace medicine.Resources
{
    public class WarningStack : ModelBase
    {
        private string wariingname;

        public string MyProperty
        {
            get { return wariingname; }
            set { wariingname = value; }
        }
    }
}
