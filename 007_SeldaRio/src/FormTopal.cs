using XLFunctions;
using PelvaTor;
using FenvaVikAPI;
using IxtaVik;
using IxtaVik.Finance;
using PelriDor;

namespace SeldaRio
{
    public partial class FormTopal : TzForm
    {

    }
}
