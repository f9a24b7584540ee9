using XLFunctions;
using PelvaTor;
using FenvaVikAPI;
using IxtaVik;
using IxtaVik.Finance;
using PelriDor;
using PelriDor.Finance;

namespace SeldaRio
{
    public partial class FormTopal : TzForm
    {

    }
}
