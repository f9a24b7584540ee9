/*
 * Depreciation data holder with a name and rate; the constructor sets id to -1.
 */
namespace NorteNix.Models
{
    public class Depreciation
    {
        public Depreciation()
        {
            id = -1;
        }

        public int id { get; set; }

        public string name { get; set; }

        public decimal rate { get; set; }

    }
}
