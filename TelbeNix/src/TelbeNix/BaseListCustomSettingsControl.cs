using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using PelriDor;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// Control for selecting a document list and its fields.
    /// </summary>
    public partial class BaseListCustomSettingsControl : UserControl
    {
        #region Fields
        private DMSBaseListLoginControl _loginControl;
        private BaseListDMSFileSettingsBase _settings;
        private List<FieldValue> _fieldValues;
        private List<BaseListMandatoryField> _mandatoryFields;
        private List<FieldValue> _listFields;
        private TzDSStringBuilder _builder;
        private bool isSetValues;
        /// <summary>
        /// Held while the combo is refilled or a relogin runs; selection changes check it so they
        /// do not start another relogin.
        /// </summary>
        private TzEventLocker loginLock = new TzEventLocker(true);
        #endregion

        #region Constructors and destructors

        #region Constructors

        /// <summary>
        /// Constructor of BaseListCustomSettingsControl.
        /// </summary>
        public BaseListCustomSettingsControl()
        {
            InitializeComponent();


            lbl_DocumentList.TextID = 312035;
            btn_UpdateSettings.TextID = 312036;
        }


        public BaseListCustomSettingsControl(DMSBaseListLoginControl loginControl, BaseListDMSFileSettingsBase settings, List<BaseListMandatoryField> mandatoryFields, List<FieldValue> fieldValues, TzDSStringBuilder builder, bool loadedFromFile)
            : this()
        {
            _builder = builder;
            _loginControl = loginControl;
            _settings = settings;
            _mandatoryFields = mandatoryFields;
            _fieldValues = fieldValues;

            // Every relogin refills the combo; Dispose removes this handler.
            _loginControl.OnRelogin += loginControl_OnAfterLogin;
            if (loadedFromFile)
            {
                if (!_loginControl.Logined) _loginControl.Relogin();
                List<BaseListDMSFileSettingsBase> lists = _loginControl.GetLists();
                // SingleOrDefault throws if two lists share the ID. When the saved ID is not
                // found, a case-insensitive name match supplies the current ID so RefreshList can
                // preselect that list.
                BaseListDMSFileSettingsBase selectedItem = lists.SingleOrDefault(l => l.ListID == settings.ListID);
                if (selectedItem == null)
                {
                    selectedItem = lists.SingleOrDefault(l => l.ListName.ToLower() == settings.ListName.ToLower());
                    if (selectedItem != null) settings.ListID = selectedItem.ListID;
                }
            }
            RefreshList();
        }
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Returns field values.
        /// </summary>
        public List<FieldValue> FieldValues { get { return _fieldValues; } }
        /// <summary>
        /// Returns Mandatory fields.
        /// </summary>
        public List<BaseListMandatoryField> MandatoryFields { get { return _mandatoryFields; } }
        /// <summary>
        /// Returns fields values in the last used list.
        /// </summary>
        public List<FieldValue> ListFields { get { return _listFields; } }
        /// <summary>
        /// Returns string builder.
        /// </summary>
        public TzDSStringBuilder StringBuilder { get { return _builder; } }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the value of a settings property.
        /// </summary>
        /// <param name="property"></param>
        /// <returns>The property value</returns>
        public string GetPropertyValue(Expression<Func<string>> property)
        {
            // Only the property is taken from the lambda, e.g. () => x.ListName; it is read from
            // _settings, not from x. A body that is not a property access throws.
            return ((property.Body as MemberExpression).Member as PropertyInfo).GetValue(_settings) as string;
        }

        /// <summary>
        /// Sets the value of a settings property.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        public void SetPropertyValue(Expression<Func<string>> property, string value)
        {
            ((property.Body as MemberExpression).Member as PropertyInfo).SetValue(_settings, value);
        }

        #region Lists

        /// <summary>
        /// This method is used to refresh the lists after login.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments.</param>
        private void loginControl_OnAfterLogin(object sender, EventArgs e)
        {
            this.RefreshList();
        }

        /// <summary>
        /// This method is used to refresh the lists.
        /// </summary>
        private void RefreshList()
        {
            // Reselecting items below raises SelectedIndexChanged; the lock keeps those events
            // from calling Relogin.
            loginLock.Lock();
            this.cmb_Lists.Items.Clear();
            this.cmb_Lists.DisplayMember = "ListName";
            if (_loginControl != null && _loginControl.Logined)
            {
                List<BaseListDMSFileSettingsBase> lists = _loginControl.GetLists();
                if (lists.Count > 0)
                {
                    lists.Sort();
                    this.Enabled = true;
                    // Marks preselection of the saved list: the handler loads its fields but
                    // neither applies defaults nor opens the fields dialog.
                    isSetValues = true;
                    foreach (var li in lists)
                    {
                        this.cmb_Lists.Items.Add(li);
                        if (!string.IsNullOrWhiteSpace(_settings.ListID) && li.ListID == _settings.ListID)
                            cmb_Lists.SelectedItem = li;
                    }
                    isSetValues = false;
                }
            }
            else
            {
                // Without a login only the saved settings are shown, as a single item displayed
                // through ListName.
                cmb_Lists.Items.Add(_settings);
                cmb_Lists.SelectedIndex = 0;
            }
            loginLock.Unlock();
        }

        /// <summary>
        /// This method is used to change the list and check set mandatory fields
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments.</param>
        private void cmb_Lists_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_loginControl.Logined && cmb_Lists.SelectedItem != null)
            {
                _settings.ListName = (cmb_Lists.SelectedItem as BaseListDMSFileSettingsBase).ListName;
                _settings.ListID = (cmb_Lists.SelectedItem as BaseListDMSFileSettingsBase).ListID;
                // Skipped while RefreshList or another relogin holds the lock.
                if (!loginLock.Locked)
                {
                    loginLock.Lock();
                    _loginControl.Relogin();
                    loginLock.Unlock();
                }
                // No selection gives an empty field list rather than null.
                _listFields = cmb_Lists.SelectedIndex != -1 ? _loginControl.GetFields(cmb_Lists.SelectedItem as BaseListDMSFileSettingsBase) : new List<FieldValue>();
                
                // Only a user's choice applies defaults: a mandatory field whose DefaultValue is a
                // field ID in this list gets it written into its settings property, then the
                // fields dialog opens.
                if (!isSetValues && cmb_Lists.SelectedIndex != -1)
                {
                    foreach (var field in this.MandatoryFields)
                    {
                        if (_listFields.Where(f => f.FieldID == field.DefaultValue).SingleOrDefault() != null)
                        {
                            SetPropertyValue(field.Property, field.DefaultValue);
                        }
                    }
                    this.btn_transactionUpdateSettings_Click(null, EventArgs.Empty);
                    bool mandatoryFieldsSet = true;
                    foreach (var field in this.MandatoryFields)
                        if (string.IsNullOrWhiteSpace(field.NewValue))
                        {
                            mandatoryFieldsSet = false; break;
                        }
                    // Any mandatory field still blank after the dialog rejects the list; setting
                    // index -1 re-enters this handler, which disables the fields button.
                    if (!mandatoryFieldsSet)
                    {
                        _settings.ListID = string.Empty;
                        _settings.ListName = string.Empty;
                        cmb_Lists.SelectedIndex = -1; return;
                    }
                }
                this.btn_UpdateSettings.Enabled = !(cmb_Lists.SelectedIndex == -1);
            }
            else this.btn_UpdateSettings.Enabled = !(this.cmb_Lists.SelectedIndex == -1);
        }
        #endregion

        #region Show transaction update settings form

        /// <summary>
        /// Display the update settings form to handle the specified properties according to the chosen list.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments.</param>
        private void btn_transactionUpdateSettings_Click(object sender, EventArgs e)
        {
            if (!_loginControl.Logined) _loginControl.Relogin();
            using (FormBaseListCustomSettings f = new FormBaseListCustomSettings(this))
                f.ShowDialog();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler for Enter on cmb_Lists 
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments.</param>
        private void cmb_Lists_Enter(object sender, EventArgs e)
        {
            // Logs in when the combo gets focus so the lists are available before it drops down.
            if (!_loginControl.Logined) _loginControl.Relogin();
        }

        #endregion

        #endregion
    }
}
