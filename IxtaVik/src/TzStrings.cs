/*
 * Holds five string constants, each equal to its own identifier, so callers refer to these keys
 * through checked names rather than repeating the literals.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

using System.Xml.XPath;

using System.Xml.Serialization;

namespace IxtaVik
{
  public class TzStrings
  {
    public const string RecurrentSettings = "RecurrentSettings";
    public const string executionDate = "executionDate";
    public const string checkIsExecuted = "checkIsExecuted";
    public const string dailyRounding = "dailyRounding";
    public const string sourceFilter = "sourceFilter";
  }

}
