/*
 * Enumerations shared by the screens: concentration units, microarray types, and how far a run has
 * got.
 */
namespace Pegasus.Common.Constants
{
    public enum NucleicAcidUnitsEnum
    {
        NgPerUl,
        UgPerUl,
        UgPerMl
    }

    public enum MicroArrayTypeEnum
    {
        Invalid,
        Dna,
        Rna,
        Ssdna,
        Other,
        OligoDna,
        OligoRna
    }

    public enum InstrumentMeasureStatus
    {
        None,
        BlankMeasured,
        SampleMeasured
    }
}
