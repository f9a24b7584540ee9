/*
 * Attaches a 16×16 DocuWare icon to the form text box that matches the configured field, and opens
 * a generated URL when the icon is clicked. Init loads the stored settings and adds the hidden
 * icon to a container. Processing then shows the icon next to the chosen text box and makes that
 * box narrower to leave room for it. Run takes the text box's text as the search value and, if the
 * parameters are not valid, opens the settings dialog. Then it generates the URL and starts it.
 * Settings are saved to and loaded from the parent's Settings string, and Done detaches the UI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace IxtaVik
{
    [TzCustomConfigClass("Name")]
    public class TzDWIntegrationManager : TzDWIntegrationManagerBase
    {
        private ContainerControl container;
        private PictureBox pb_DocuWare;

        /// <summary>
        /// Every TzDWControl value is put in as a key by the constructor, so lookups in Processing
        /// find a key even before SetControl has assigned a text box.
        /// </summary>
        private Dictionary<TzDWControl, TextBox> controls = new Dictionary<TzDWControl, TextBox>();

        private List<TzDWControl> items;
        private ToolTip toolTip;
        /// <summary>
        /// Set while the settings dialog is open, so Run neither reads the text box nor opens a
        /// second dialog.
        /// </summary>
        private bool isConfiguring;
        private IDWIntegrationManager parent;

        public bool IsIntegrated
        {
            // Both the license and the parent's activation must be true before any text box gets
            // the icon.
            get { return IsLicensed && parent.Activated; }
        }

        public TzDWIntegrationManager(IDWIntegrationManager parent)
        {
            this.parent = parent;

            items = new List<TzDWControl>();
            foreach (TzDWControl c in TzAttributProvider.GetEnums(typeof(TzDWControl)))
            {
                controls.Add(c, null);
                items.Add(c);
            }
        }

        public List<TzDWControl> Items
        {
            get { return items; }
        }

        public void Init(ContainerControl parent)
        {
            // Clears any earlier attachment without saving, so stored settings are not overwritten
            // before they are loaded.
            Done(false);
            LoadSettings();
            container = parent;
            toolTip = new System.Windows.Forms.ToolTip();

            pb_DocuWare = new PictureBox();
            pb_DocuWare.Visible = false;
            pb_DocuWare.Image = TelbeNix.Properties.Resources.DocuWare.ToBitmap();
            pb_DocuWare.BackgroundImageLayout = ImageLayout.Center;
            pb_DocuWare.Size = new Size(16, 16);
            pb_DocuWare.Click += pb_DocuWare_Click;
            pb_DocuWare.MouseEnter += pb_DocuWare_MouseEnter;
            pb_DocuWare.MouseLeave += pb_DocuWare_MouseLeave;
            container.Controls.Add(pb_DocuWare);
        }

        public void Done(bool saveSettings = true)
        {
            if (saveSettings)
            {
                SaveSettings();
            }
            if (container != null)
            {
                container.Controls.Remove(pb_DocuWare);
            }
            container = null;

            if (toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            if (pb_DocuWare != null)
            {
                pb_DocuWare.Dispose();
                pb_DocuWare = null;
            }

            // Only the text box references are cleared; the keys stay so that later lookups still
            // find them.
            foreach (TzDWControl c in items)
            {
                controls[c] = null;
            }
        }

        public void SetControl(TzDWControl dwControl, TextBox textControl)
        {
            controls[dwControl] = textControl;
        }

        public DialogResult ShowSettings()
        {
            // Takes a snapshot of the current settings so that Cancel can restore them with Load.
            string memento = Save();
            using (TzDWIntegratorForm form = new TzDWIntegratorForm(this))
            {
                isConfiguring = true;
                try
                {
                    DialogResult result = form.ShowDialog(container);
                    if (result == DialogResult.OK)
                    {
                        SaveSettings();
                        // On OK the icon is placed again, because the configured field may have
                        // changed.
                        Processing();
                    }
                    else
                    {
                        Load(memento);
                    }
                    return result;
                }
                finally
                {
                    isConfiguring = false;
                }
            }
        }

        public void Processing()
        {
            // Does nothing before Init or after Done, since the icon does not exist then.
            if (container == null) return;

            TextBox textControl = null;
            // The icon's Tag holds the text box it is currently attached to, so the earlier one
            // can have its width restored.
            TextBox oldTextControl = (TextBox)pb_DocuWare.Tag;

            if (IsIntegrated)
            {
                if (controls.ContainsKey(this.field))
                {
                    textControl = controls[this.field];
                }
            }

            pb_DocuWare.Tag = textControl;

            if (oldTextControl != null && oldTextControl != textControl)
            {
                // Gives back the 18 pixels taken earlier: 16 for the icon plus spacing.
                oldTextControl.Width += 18;
            }

            if (textControl == null)
            {
                pb_DocuWare.Visible = false;
                return;
            }

            if (textControl != oldTextControl)
            {
                // Narrows the new box only once. A repeated call for the same box leaves it alone,
                // so a 200-pixel box stays at 182.
                textControl.Width -= 18;
            }

            // Places the icon one pixel past the narrowed box's right edge and two pixels below
            // its top.
            pb_DocuWare.Location = new Point(textControl.Right + 1, textControl.Top + 2);
            pb_DocuWare.BringToFront();
            pb_DocuWare.Visible = true;
        }

        public string Run()
        {
            // Without a container, the validation and the dialog are skipped and the URL is
            // generated straight away.
            if (container != null)
            {
                if (!isConfiguring)
                {
                    TextBox textControl = (TextBox)pb_DocuWare.Tag;
                    SearchFieldValue = textControl == null ? "" : textControl.Text;
                }

                if (!IsValid)
                {
                    if (!isConfiguring)
                    {
                        // Stops if the user cancels the dialog; after OK the parameters are
                        // checked again.
                        if (ShowSettings() != DialogResult.OK) return string.Empty;
                    }
                    if (!IsValid)
                    {
                        MessageBox.Show(container, TzLocalization.CreateText(299807, "DocuWare parameters is not valid"), TzLocalization.CreateText(299808, "DocuWare"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return string.Empty;
                    }
                }
            }

            string url = Generate();
            // The using block disposes the Process object returned by Process.Start.
            using (Process.Start(url))
            {
            }

            return url;
        }

        public void LoadSettings()
        {
            this.Load(parent.Settings);
        }

        public void SaveSettings()
        {
            parent.Settings = this.Save();
        }

        private void textControl_TextChanged(object sender, EventArgs e)
        {
            Processing();
        }

        private void pb_DocuWare_Click(object sender, EventArgs e)
        {
            Run();
        }

        private void pb_DocuWare_MouseLeave(object sender, EventArgs e)
        {
            // Clearing the text hides the tooltip until the pointer enters the icon again.
            toolTip.SetToolTip(pb_DocuWare, "");
        }

        private void pb_DocuWare_MouseEnter(object sender, EventArgs e)
        {
            toolTip.SetToolTip(pb_DocuWare, TzLocalization.CreateText(299809, "Click icon to open file from DocuWare"));
        }
    }
}
