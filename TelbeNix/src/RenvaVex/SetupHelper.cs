/*
 * Shows or clears a status message on a toolbar, keeping a progress bar's visibility tied to the
 * status label's, and adds items to that toolbar.
 */
using System.Windows.Forms;
using PelriDor;

namespace RenvaVex
{
    public class SetupHelper
    {
        private TzToolStrip _toolBar;
        private TzToolStripStatusLabel _statusLabel;
        private ToolStripProgressBar _progressBar;

        public SetupHelper(TzToolStrip toolBar, TzToolStripStatusLabel label, ToolStripProgressBar progressBar)
        {
            _toolBar = toolBar;
            _statusLabel = label;
            _progressBar = progressBar;
        }

        public void ShowStatus(string message)
        {
            _statusLabel.Text = message;

            // Visibility changes only when it disagrees with the message: a visible label given
            // null or blank text hides label and progress bar together, and a hidden label given
            // text shows both.
            if (_statusLabel.Visible == string.IsNullOrWhiteSpace(message))
                _statusLabel.Visible = _progressBar.Visible = !string.IsNullOrWhiteSpace(message);
        }

        public void HideStatus()
        {
            ShowStatus(null);
        }

        public void AddToolbarControl(ToolStripItem control)
        {
            _toolBar.Items.Add(control);
        }
    }
}
