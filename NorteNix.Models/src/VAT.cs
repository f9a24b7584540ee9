namespace NorteNix.Models
{
    /// <summary>
    /// A VAT code of the current VAT period.
    /// </summary>
    public class VAT
    {
        public VAT()
        {
            id = -1;
            accountFID = -1;
        }

        public int id { get; set; }

        public string code { get; set; }

        public string description { get; set; }

        public decimal rate { get; set; }

        public int accountFID { get; set; }

        public bool isInclusive { get; set; }
    }
}
