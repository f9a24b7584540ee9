using System.Windows.Forms;
using IxtaVik;

namespace PelriDor
{
  /// <summary>
  /// Names the help page (TzHelpTopic) that F1 opens on a control, in the help file set as
  /// HelpNamespace.
  /// </summary>
  public class TzHelpProvider : HelpProvider
  {
    public void SetHelpKeyword(Control control, TzHelpTopic topic)
    {
      SetHelpNavigator(control, HelpNavigator.Topic);
      SetHelpKeyword(control, topic.ToString());
    }

    /// <summary>
    /// Opens the help file at its contents.
    /// </summary>
    public void ShowHelp()
    {
      if (!string.IsNullOrEmpty(HelpNamespace))
        Help.ShowHelp(null, HelpNamespace);
    }
  }
}
