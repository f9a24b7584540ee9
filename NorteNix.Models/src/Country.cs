/*
 * Country data holder with a code and name; the constructor sets id to -1.
 */
namespace NorteNix.Models
{
    public class Country
    {
        public Country()
        {
            id = -1;
        }

        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }

    }
}
