namespace TelbeNix
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using FenvaVikAPI;
    using PelriDor;
    using System.ComponentModel;

    /// <summary>
    /// A combo box that automatically appears in Microsoft ToolStrip
    /// controls (<see cref="ToolStrip"/>, <see cref="MenuStrip"/>,
    /// or <see cref="StatusStrip"/>). Specialized for clients list.
    /// </summary>
    public class TzClientToolStripComboBox : TzToolStripComboBox
    {
        /// <summary>
        /// lastIndex is the last real selection (&gt;= 0), kept so unmatched text can be reverted.
        /// baseSelectedIndex is the last index passed to base handlers. When the two differ, a
        /// change has not been reported yet.
        /// </summary>
        private DataTable dt;
        private int lastIndex = -1;
        private int baseSelectedIndex = -1;

        /// <summary>
        /// Constructor, by default <see cref="ToolStripComboBox"/>
        /// <see cref="ToolStripComboBox.DropDownStyle"/> is 
        /// set to <see cref="ComboBoxStyle.DropDown"/>.
        /// </summary>
        public TzClientToolStripComboBox()
        {
            // With ListItems as source, suggestions come from the items' display text.
            DropDownStyle = ComboBoxStyle.DropDown;
            MaxDropDownItems = 50;
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            AutoCompleteSource = AutoCompleteSource.ListItems;
        }

        /// <summary>
        /// Gets or sets a DataTable containing characters in msClients table.
        /// </summary>
        /// <value>Returns DataTable.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataTable DataTable
        {
            get { return dt; }
            set
            {
                dt = value;

                // Null only stores the table. The current items and indexes are left as they are.
                if (value == null)
                    return;

                AutoCompleteCustomSource.Clear();
                Items.Clear();

                lastIndex = -1;
                baseSelectedIndex = -1;

                // This ends up as the longest display length plus one. For example, names of
                // length 3 and 6 give 7, so their space values are 4 and 1.
                int maxItemLength = 0;
                var list = new System.Collections.Generic.List<Client>();
                foreach (DataRow row in dt.Rows)
                {
                    var item = new Client();
                    item.Import(row);
                    list.Add(item);

                    string itemName = item.ToString();
                    if (itemName.Length >= maxItemLength)
                        maxItemLength = itemName.Length + 1;
                }

                // Use an alligned display format in the list.
                foreach (var i in list)
                {
                    string itemName = i.ToString();
                    i.space = maxItemLength - itemName.Length;

                    // Add to combo box
                    Items.Add(i);

                    // Add to autocomplete list
                    AutoCompleteCustomSource.Add(i.Name);
                }

                // Update Combobox's width.
                ResizeCombobox();
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Filter event for fake selection indexes, i.e text was added without selecting an item in the combo box list.
            bool fireEvent = true; // Is the event legit?
            // Once a valid item has been selected, a later -1 (typed text matching no item) is
            // swallowed. It is passed on only before any valid selection.
            if (SelectedIndex != -1) // Is this a valid selected item index change?
                lastIndex = SelectedIndex; // Save last so it can be restored on timeout.
            else if (lastIndex != -1) // lastIndex == -1, valid when starting out with empty text or the first try.
                fireEvent = false; // If we have a valid lastIndex then someone set a fake SelectedIndex = -1.

            // Process only non-dropdown, to handle non selected item text being typed.
            if (fireEvent && !DroppedDown)
            {
                // Changes made while the list is open are not reported here. OnLeave reports them
                // once lastIndex and baseSelectedIndex differ.
                baseSelectedIndex = SelectedIndex;
                base.OnSelectedIndexChanged(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Any key closes an open list after the base handling.
            base.OnKeyDown(e);

            // Work-around: Hiding drop down with <ESC> prior to pressing <UP/DOWN> arrow
            // affects other controls, the current control seems ungettable with drop down hidden.
            if (DroppedDown)
                DroppedDown = false;
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);

            // Select all text when arrow is clicked, i.e dropdown is activated.
            SelectAll();
        }

        // 
        // Process the up, down and enter keys
        // 
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            // Do not process focus lost
            // We don't get the focus lost message until into KeyValidating, too late,
            // we will have selected a new control and the message would be lost.

            bool hasFocus = false;
            try
            {
                switch (keyData)
                {
                    // 
                    // Prior (Page Up) and Up Arrow (Window up)
                    case Keys.Prior:
                    case Keys.Up:
                        // Wraps around only with the list open and more than one item. With 3
                        // items, Up from index 0 gives index 2, and Up from -1 also lands on the
                        // last item.
                        if (DroppedDown && (Items.Count > 1))
                        {
                            int newindex = SelectedIndex - 1;
                            if (newindex < 0)
                                newindex = Items.Count - 1;
                            Text = Items[newindex].ToString();
                            SelectAll();
                            return true;
                        }
                        break;
                    // 
                    // Next(Page Down) and Down arrow
                    case Keys.Next:
                    case Keys.Down:
                        if (DroppedDown && (Items.Count > 1))
                        {
                            // Down from the last item wraps to 0, and from -1 it goes to 0.
                            int newindex = SelectedIndex + 1;
                            if (newindex == Items.Count)
                                newindex = 0;
                            Text = Items[newindex].ToString();
                            SelectAll();
                            return true;
                        }
                        break;
                    // 
                    // Handle Tab & Return for non-dropdown text input.
                    case Keys.Tab:
                    case Keys.Return:
                        {
                            hasFocus = true;

                            // Always remove drop down, user is wants to leave.
                            if (DroppedDown)
                                DroppedDown = false;

                            // Always select a matching or select last valid client if available.
                            bool validInput = false;
                            // The key is consumed whenever no item was selected, matched or not,
                            // so Tab stays in the box after resolving the text. With a selected
                            // item it goes to the base handling.
                            if (SelectedIndex == -1)
                            {
                                validInput = true;
                                ProcessClient();
                            }

                            // Did we have valid input, then intercept done.
                            if (validInput)
                                return true;  // Handles Enter or TAB.

                            break;
                        }
                }

                // Every key not consumed above, including Tab or Return with an item selected,
                // goes to the base handling.
                return base.ProcessCmdKey(ref m, keyData);

            }
            finally
            {   // Select all text in drop down text transition.
                // Note: When using "Suggest" in autocomplete the text
                //       are typically suggested selected highlighted.
                //       Solve this by selecting all again with tab for
                //       example but while on |Enter| only do this when
                //       we are still focused (input arguments are valid).
                if (Focused && hasFocus)
                    SelectAll();
            }
        }

        /// <summary>
        /// Text left unmatched on focus loss is resolved here, then any change held back while the
        /// list was open is reported.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // Always select a matching or select last valid client if available.
            if (SelectedIndex == -1)
            {
                // Special case, when the combobox is selected by TAB
                // and then LEFT | RIGHT | HOME | END or any key except
                // it's designated shortcut key to open combobox list,
                // and then TAB again to leave. Expected behavior would
                // be to check just the selected textchange when Text
                // hadn't been modified.
                ProcessClient();
            }

            // Process an events missed during a possible input timeout since last key was entered.
            if (lastIndex != baseSelectedIndex)
                OnSelectedIndexChanged(EventArgs.Empty);
        }

        // Parse comboBox.Text for matched client.
        // Select a matching text in the combobox or select the last text that was successfully matched.
        private bool ProcessClient()
        {
            // Empty text skips matching and falls through to the revert.
            string text = ComboBox.Text;
            if (!string.IsNullOrEmpty(text))
            {
                foreach (object item in Items)
                {
                    // The comparison is exact and ordinal, ignoring case, against each item's
                    // display text. The first equal item is selected.
                    if (StringComparer.OrdinalIgnoreCase.Compare(item.ToString(), text) == 0)
                    {
                        SelectedItem = item;
                        return true;
                    }
                }
            }

            // No client was selected, i.e within valid interval.
            if (lastIndex >= 0 && lastIndex < Items.Count)
                SelectedIndex = lastIndex;
            else // Fall back to empty selection.
                Text = string.Empty;

            return false;
        }

    }
}
