/*
 * Number range data holder scoped by fiscalYearFID, with a start number, current number and
 * default flag. The constructor sets only id to -1.
 */
namespace NorteNix.Models
{
    public class NumRange
    {
        public NumRange()
        {
            id = -1;
        }

        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }

        public int fiscalYearFID { get; set; }

        public int startNum { get; set; }

        public int currNum { get; set; }

        public bool isDefault { get; set; }
    }
}
