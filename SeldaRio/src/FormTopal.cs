/*
 * Creates the form, then runs InitForm, which builds its toolbar, links and handlers.
 */
using PelvaTor;
using FenvaVikAPI;
using IxtaVik;
using PelriDor;

namespace SeldaRio
{
    public partial class FormTopal : TzForm
    {
        public FormTopal() : base(false, true)
        {
            InitForm();
        }
    }
}
