using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// Arguments of a page leaving: Page is the page the wizard goes to next; a handler may set
  /// another page, or the leaving page itself to stay on it.
  /// </summary>
  public class PageEventArgs : EventArgs
  {
    public PageEventArgs(TzWizardPage page)
    {
      Page = page;
    }

    public TzWizardPage Page { get; set; }

    /// <summary>
    /// Keeps the wizard on the leaving page.
    /// </summary>
    public bool Cancel { get; set; }
  }

  public delegate void PageEventHandler(object sender, PageEventArgs e);

  /// <summary>
  /// One step of a TzWizard.
  /// </summary>
  public class TzWizardPage : Panel
  {
    public event EventHandler ShowFromNext;
    public event EventHandler ShowFromBack;
    public event PageEventHandler BeforeCloseFromNext;
    public event PageEventHandler CloseFromNext;
    public event PageEventHandler CloseFromBack;

    /// <summary>
    /// On a finish page the Next button reads Finish and closes the form with OK.
    /// </summary>
    [DefaultValue(false)]
    public bool IsFinishPage { get; set; }

    internal void OnShowFromNext()
    {
      if (ShowFromNext != null)
        ShowFromNext(this, EventArgs.Empty);
    }

    internal void OnShowFromBack()
    {
      if (ShowFromBack != null)
        ShowFromBack(this, EventArgs.Empty);
    }

    internal void OnCloseFromNext(PageEventArgs e)
    {
      if (BeforeCloseFromNext != null)
        BeforeCloseFromNext(this, e);
      if (CloseFromNext != null)
        CloseFromNext(this, e);
    }

    internal void OnCloseFromBack(PageEventArgs e)
    {
      if (CloseFromBack != null)
        CloseFromBack(this, e);
    }
  }

  /// <summary>
  /// Shows its pages one at a time with Back, Next/Finish and Cancel buttons. Finish and Cancel
  /// close the form holding the wizard with OK and Cancel.
  /// </summary>
  public class TzWizard : UserControl
  {
    private readonly List<TzWizardPage> pages = new List<TzWizardPage>();
    private readonly Stack<TzWizardPage> history = new Stack<TzWizardPage>();
    private readonly Panel panelButtons = new Panel();
    private readonly Button btnBack = new Button();
    private readonly Button btnNext = new Button();
    private readonly Button btnCancel = new Button();
    private TzWizardPage current;

    public TzWizard()
    {
      panelButtons.Dock = DockStyle.Bottom;
      panelButtons.Height = 40;
      btnCancel.Anchor = btnNext.Anchor = btnBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnBack.Text = "< Back";
      btnCancel.Text = TzTextLocalizer.Localize(520001, "Cancel");
      btnBack.Click += delegate { Back(); };
      btnNext.Click += delegate { Next(); };
      btnCancel.Click += delegate { CloseForm(DialogResult.Cancel); };
      panelButtons.Controls.AddRange(new Control[] { btnBack, btnNext, btnCancel });
      panelButtons.Layout += delegate
      {
        btnCancel.SetBounds(panelButtons.Width - 85, 8, 75, 24);
        btnNext.SetBounds(panelButtons.Width - 170, 8, 75, 24);
        btnBack.SetBounds(panelButtons.Width - 250, 8, 75, 24);
      };
      Controls.Add(panelButtons);
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public PageCollection Pages
    {
      get { return new PageCollection(this); }
    }

    [DefaultValue(true)]
    public bool NextEnabled
    {
      get { return btnNext.Enabled; }
      set { btnNext.Enabled = value; }
    }

    [DefaultValue(true)]
    public bool BackEnabled
    {
      get { return btnBack.Enabled; }
      set { btnBack.Enabled = value && history.Count > 0; }
    }

    public void SetFinishPage(TzWizardPage page, bool isFinish)
    {
      page.IsFinishPage = isFinish;
      if (page == current)
        UpdateButtons();
    }

    /// <summary>
    /// Leaves the current page forward and shows the given one.
    /// </summary>
    public void NextTo(TzWizardPage page)
    {
      if (current != null)
        history.Push(current);
      Show(page, true);
    }

    private void Next()
    {
      if (current == null)
        return;
      if (current.IsFinishPage)
      {
        CloseForm(DialogResult.OK);
        return;
      }

      int i = pages.IndexOf(current);
      PageEventArgs e = new PageEventArgs(i + 1 < pages.Count ? pages[i + 1] : null);
      current.OnCloseFromNext(e);
      if (e.Cancel || e.Page == null || e.Page == current)
        return;

      NextTo(e.Page);
    }

    private void Back()
    {
      if (current == null || history.Count == 0)
        return;

      PageEventArgs e = new PageEventArgs(history.Peek());
      current.OnCloseFromBack(e);
      if (e.Cancel || e.Page == null || e.Page == current)
        return;

      if (e.Page == history.Peek())
        history.Pop();
      Show(e.Page, false);
    }

    private void Show(TzWizardPage page, bool forward)
    {
      foreach (TzWizardPage other in pages)
      {
        if (other != page)
          other.Visible = false;
      }

      current = page;
      page.Dock = DockStyle.Fill;
      page.Visible = true;
      // The button panel docks first at the bottom, the page fills what is left.
      panelButtons.SendToBack();
      page.BringToFront();
      UpdateButtons();

      if (forward)
        page.OnShowFromNext();
      else
        page.OnShowFromBack();
    }

    private void UpdateButtons()
    {
      btnBack.Enabled = history.Count > 0;
      btnNext.Enabled = true;
      btnNext.Text = current.IsFinishPage ? "Finish" : "Next >";
    }

    private void CloseForm(DialogResult result)
    {
      Form form = FindForm();
      if (form != null)
        form.DialogResult = result;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      if (current == null && pages.Count > 0)
        Show(pages[0], true);
    }

    /// <summary>
    /// The pages in their order.
    /// </summary>
    public class PageCollection
    {
      private readonly TzWizard wizard;

      internal PageCollection(TzWizard wizard)
      {
        this.wizard = wizard;
      }

      public void AddRange(TzWizardPage[] pages)
      {
        foreach (TzWizardPage page in pages)
        {
          wizard.pages.Add(page);
          if (page.Parent != wizard)
            wizard.Controls.Add(page);
        }
      }
    }
  }
}
