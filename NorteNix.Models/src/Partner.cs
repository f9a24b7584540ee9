/*
 * Partner data holder with a name, description and decimal participation; the constructor sets id
 * to -1.
 */
namespace NorteNix.Models
{
    public class Partner
    {
        public Partner()
        {
            id = -1;

        }

        public int id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public decimal participation { get; set; }
    }
}
