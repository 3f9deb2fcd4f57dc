/*
 * Plain data: a country's name, native name and country code.
 */
namespace Model.DataTypes
{
    public class CountryInfo
    {
        public string Name { get; set; }
        public string NativeName { get; set; }
        public string CountryCode { get; set; }
    }
}
