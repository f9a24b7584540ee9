using System;
using System.ComponentModel;
using System.Windows.Forms;
using IxtaVik;

namespace PelriDor
{
  /// <summary>
  /// Base window of the kit. Its steps run in this order: InitForm (called by the default
  /// constructor, or by the subclass constructor that builds the controls), Localization and
  /// ApplySchema when the form loads, OnShowed once it is shown, DoneForm when it is disposed.
  /// </summary>
  public class TzForm : Form
  {
    private int textID;
    private bool isModal;
    private bool localize = true;

    /// <summary>
    /// Names the help page F1 opens; set to HelpTopic when the form loads.
    /// </summary>
    protected TzHelpProvider helpProvider = new TzHelpProvider();

    /// <summary>
    /// Set once the form is disposed, for callbacks arriving later.
    /// </summary>
    protected bool isDisposed;

    /// <summary>
    /// Builds the controls of the form (InitForm).
    /// </summary>
    public TzForm()
    {
      InitForm();
    }

    /// <summary>
    /// A subclass using this constructor builds its controls itself by calling InitForm after
    /// setting its own fields.
    /// </summary>
    /// <param name="isModal">the form is meant to be shown as a dialog.</param>
    /// <param name="localize">Localization runs when the form loads.</param>
    public TzForm(bool isModal, bool localize)
    {
      this.isModal = isModal;
      this.localize = localize;
    }

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    /// <summary>
    /// Whether the form takes part in saving its layout; forms that keep none override it with
    /// false.
    /// </summary>
    [Browsable(false)]
    public virtual bool IsConfigActive
    {
      get { return true; }
    }

    /// <summary>
    /// The help page of this form.
    /// </summary>
    [Browsable(false)]
    public virtual TzHelpTopic HelpTopic
    {
      get { return default(TzHelpTopic); }
    }

    /// <summary>
    /// Builds the controls of the form.
    /// </summary>
    protected virtual void InitForm()
    {
      if (isModal)
        ShowInTaskbar = false;
    }

    /// <summary>
    /// Releases what InitForm built.
    /// </summary>
    protected virtual void DoneForm()
    {
    }

    /// <summary>
    /// Sets the TextIDs of the form and its controls.
    /// </summary>
    protected virtual void Localization()
    {
    }

    /// <summary>
    /// Applies colours that depend on the form's own ones.
    /// </summary>
    protected virtual void ApplySchema()
    {
    }

    /// <summary>
    /// Runs after the form has been shown.
    /// </summary>
    protected virtual void OnShowed(EventArgs e)
    {
    }

    protected virtual void OnDebugModeChanged()
    {
    }

    protected override void OnLoad(EventArgs e)
    {
      if (localize)
        Localization();
      ApplySchema();
      helpProvider.SetHelpKeyword(this, HelpTopic);
      base.OnLoad(e);
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      OnShowed(e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && !isDisposed)
      {
        isDisposed = true;
        DoneForm();
      }
      base.Dispose(disposing);
    }
  }
}
