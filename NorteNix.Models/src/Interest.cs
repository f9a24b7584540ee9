/*
 * Interest data holder with a name; the constructor sets id to -1.
 */
namespace NorteNix.Models
{
    public class Interest
    {
        public Interest()
        {
            id = -1;
        }

        public int id { get; set; }

        public string name { get; set; }

    }
}
