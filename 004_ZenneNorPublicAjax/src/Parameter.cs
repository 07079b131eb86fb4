/*
 * Name and value pair that the requests use to build their query parameters.
 */
namespace ZenneNor.Public.Ajax
{
    public class Parameter
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public Parameter()
        {
        }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Formats the pair as name=value with no escaping. For example, id and 5 give id=5, and a
        /// null Value gives id=.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", Name, Value);
        }
    }
}
