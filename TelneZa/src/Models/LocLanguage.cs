/*
 * Pairs a language name with a version, both kept as strings.
 */
namespace TelneZa.Models
{
    class LocLanguage
    {
        public string name { get; set; }
        public string version { get; set; }
    }
}
