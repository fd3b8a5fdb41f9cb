/*
 * An oligo calculator view model that keeps its base class behaviour unchanged.
 */
namespace Pegasus.Client.Modules.NucleicAcid
{

    public class OligoDnaCalculatorViewModel : OligoBaseCalculatorViewModel
    {

        public OligoDnaCalculatorViewModel()
        {

        }
    }
}
