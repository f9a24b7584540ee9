/*
 * Pay type data holder. The constructor sets id to -1 and personRoleFID to 3, where Invoice uses
 * 2.
 */
namespace NorteNix.Models
{
    public class PayType
    {
        public PayType()
        {
            id = -1;
            personRoleFID = 3;
        }

        public int id { get; set; }

        public int personRoleFID { get; set; }

        public string name { get; set; }

        public bool isManual { get; set; }

    }
}
