/*
 * An oligo calculator view model that differs from its base only by setting NucleicAcidType to
 * "RNA".
 */
namespace Pegasus.Client.Modules.NucleicAcid
{
    public class OligoRnaCalculatorViewModel : OligoBaseCalculatorViewModel
    {
        public OligoRnaCalculatorViewModel()
        {
            NucleicAcidType = "RNA";
        }
    }
}
