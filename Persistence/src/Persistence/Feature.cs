/*
 * Plain data holder for a named feature value with a numeric id and environment; the parameterless
 * constructor lets callers set the properties one by one.
 */
namespace Persistence
{
    public class Feature
    {
        public string name { get; set; }
        public int id { get; set; }
        public int environment { get; set; }
        public string value{ get; set; }

        public Feature()
        {
        }

        public Feature(string name, string value, int id, int environment)
        {
            this.name = name;
            this.value = value;
            this.id = id;
            this.environment = environment;
        }
    }
}
