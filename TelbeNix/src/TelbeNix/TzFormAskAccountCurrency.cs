/*
 * Yes/No warning dialog about changing a nominal account's currency to the default; the account
 * code given to the constructor is stored and passed with the question template to
 * TzLocalization.CreateText for the label.
 */
using System.Windows.Forms;
using IxtaVik;
using PelriDor;

namespace TelbeNix
{
    public partial class TzFormAskAccountCurrency : TzForm
    {
        public bool ApplySelection { get { return chb_ApplySelection.Checked; } }

        private string code = "";

        public TzFormAskAccountCurrency(string code)
        {
            InitializeComponent();
            // Localization reads this field for the label text, so it must be set before
            // Localization runs.
            this.code = code;
        }

        protected override void Localization()
        {
            base.Localization();
            btn_Yes.TextID = 520094;
            btn_No.TextID = 520095;
            this.TextID = 520040;
            chb_ApplySelection.TextID = 150376;
            lbl_Quation.Text = TzLocalization.CreateText(150377, "To change currency of nominal account {0} to default?", code);
        }
    }
}
