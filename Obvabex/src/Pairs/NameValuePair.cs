/*
 * Holds one name with an untyped value, each read and written through a plain property.
 */
namespace Pairs
{
    internal class NameValuePair
    {
        private string _name;
        private object _value;

        public NameValuePair()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
