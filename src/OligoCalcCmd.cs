/*
 * Computes physical properties of a DNA or RNA oligo, single or double stranded, from its base
 * sequence, using only static shared state. A caller sets the sequence, the nucleic acid type and
 * the options through the properties, calls CalculateOligoProperties, then reads the results back
 * through the same properties. That method uppercases, truncates and regroups the sequence, counts
 * bases and neighbor pairs, and derives molecular weight, percent GC, extinction coefficient,
 * concentration factor and two melting points. CalculateExtinctionCoefficient supplies the
 * nearest-neighbor absorbance sum for each strand. The cleaned sequence replaces the input, and
 * every result except the melting points is reset on each call.
 */
using System;
using System.Text;

namespace Pegasus.Client.Modules.NucleicAcid
{
    // http://eu.idtdna.com/UserFiles/File/OligoAnalyzer/OligoAnalyzer_TechNote_method_equation.pdf
    // https://www.bioline.com/media/calculator/01_01.htm
    public static class OligoCalcCmd
    {
        // Base sequence
        private static string strBaseSequence = "";

        // Use this variable to specify whether the calc is DNA or RNA
        private static string strNucleicAcidType = "DNA";

        // Other values that can be set before calling CalculateOligoProperties()
        private static bool fPhosphorylated = false;
        /// <summary>
        /// Read only on the RNA path, and only when Phosphorylated is false. It then adds 159 to
        /// each strand's weight.
        /// </summary>
        private static bool fTriPhosphorylated = false; // 5' triphosphorylated
        /// <summary>
        /// When true, molecular weight and extinction coefficient cover both the given strand and
        /// its reverse complement, summed.
        /// </summary>
        private static bool fDoubleStranded = false;
        private static bool fModification = false;      // Modification present
        /// <summary>
        /// Added to the molecular weight only when Modification is true, both in the concentration
        /// factor and in the MolecularWeight getter. The stored dMolecularWeight never includes it.
        /// </summary>
        private static double dModificationWeight = 0.0;
        /// <summary>
        /// Must be above zero for either melting point to be recomputed, because it goes into
        /// log10. Each tenfold rise adds 16.6 degrees.
        /// </summary>
        private static double dCationMolarity = 0.05;   // default to 50 mM NaCl
        /// <summary>
        /// Divided by 4 inside the natural log of the nearest-neighbor formula, so the 10 uM
        /// default enters as ln(0.0000025). It must be above zero for that melting point to be
        /// recomputed.
        /// </summary>
        private static double dOligoMolarity = 0.00001; // default to 10 uM
        /// <summary>
        /// Read only by the salt-adjusted formula for 50 or more bases, which lowers the result by
        /// 0.62 degrees per unit.
        /// </summary>
        private static double dPercentFormamide = 0.0;

        // CalculateOligoProperties() returns the following values
        private static double dMolecularWeight = 0.0;
        /// <summary>
        /// Uses only the G and C counts over all counted bases, so "ACGT" gives 50 and an empty
        /// sequence gives 0.
        /// </summary>
        private static double dPercentGC = 0.0;
        /// <summary>
        /// Sum of the A, C, G, T and U counts; spaces and anything after the truncation point are
        /// excluded.
        /// </summary>
        private static int nTotalNumBases = 0;

        private static string strNucleicAcidTypeValidated = "DNA";

        // Results of oligo calculations
        private static long lExtinctionCoefficient = 0;
        /// <summary>
        /// Molecular weight plus any modification weight, times 1000, divided by the extinction
        /// coefficient. It stays 0 whenever the coefficient is not positive.
        /// </summary>
        private static double dConcentrationFactor = 0.0;

        // [Na+] corrected melting point
        private static double dSaltAdjustedMeltingPoint = 0.0;

        // Nearest neighbor method
        private static double dNearestNeighborMeltingPoint = 0.0;

        // Number of each type of base in the sequence
        private static int nNumA = 0;
        private static int nNumC = 0;
        private static int nNumG = 0;
        private static int nNumT = 0;
        /// <summary>
        /// U is counted here and in the total, but it never forms a neighbor pair in the melting
        /// point counts.
        /// </summary>
        private static int nNumU = 0;

        // Extinction coefficients
        private static readonly long ldA = 15400;
        /// <summary>
        /// These single-base values, with ldA, are returned directly for a one-base DNA sequence.
        /// They are also subtracted once for each interior base in the nearest-neighbor sum.
        /// </summary>
        private static readonly long ldC = 7400;
        private static readonly long ldG = 11500;
        private static readonly long ldT = 8700;
        /// <summary>
        /// RNA single-base values, used when NucleicAcidType is RNA. A and G match the DNA values;
        /// C and U differ.
        /// </summary>
        private static readonly long lrA = 15400;
        private static readonly long lrC = 7200;
        private static readonly long lrG = 11500;
        private static readonly long lrU = 9900;
        /// <summary>
        /// DNA pair values are keyed by first base, then second base in reading order, so ldAdC
        /// applies wherever A is directly followed by C.
        /// </summary>
        private static readonly long ldAdA = 27400;
        private static readonly long ldAdC = 21200;
        private static readonly long ldAdG = 25000;
        private static readonly long ldAdT = 22800;
        private static readonly long ldCdA = 21200;
        private static readonly long ldCdC = 14600;
        private static readonly long ldCdG = 18000;
        private static readonly long ldCdT = 15200;
        private static readonly long ldGdA = 25200;
        private static readonly long ldGdC = 17600;
        private static readonly long ldGdG = 21600;
        private static readonly long ldGdT = 20000;
        private static readonly long ldTdA = 23400;
        private static readonly long ldTdC = 16200;
        private static readonly long ldTdG = 19000;
        private static readonly long ldTdT = 16800;
        /// <summary>
        /// RNA pair values use the same first-then-second naming as the DNA table, with U in place
        /// of T.
        /// </summary>
        private static readonly long lrArA = 27400;
        private static readonly long lrArC = 21000;
        private static readonly long lrArG = 25000;
        private static readonly long lrArU = 24000;
        private static readonly long lrCrA = 21000;
        private static readonly long lrCrC = 14200;
        private static readonly long lrCrG = 17800;
        private static readonly long lrCrU = 16200;
        private static readonly long lrGrA = 25200;
        private static readonly long lrGrC = 17400;
        private static readonly long lrGrG = 21600;
        private static readonly long lrGrU = 21200;
        private static readonly long lrUrA = 24600;
        private static readonly long lrUrC = 17200;
        private static readonly long lrUrG = 20000;
        private static readonly long lrUrU = 19600;

        // Nearest neighbor calc
        private static char cPreviousChar = 'X';

        // Number of each base neighbor
        private static int nNum_AA_TT = 0;
        /// <summary>
        /// Each counter pools a pair with the pair it faces on the complementary strand. For
        /// example, both AG and CT increment nNum_AG_CT, so one set of enthalpy and entropy
        /// constants serves both.
        /// </summary>
        private static int nNum_AG_CT = 0;
        private static int nNum_AT_AT = 0;
        private static int nNum_AC_GT = 0;
        private static int nNum_GA_TC = 0;
        private static int nNum_GG_CC = 0;
        private static int nNum_GC_GC = 0;
        private static int nNum_TA_TA = 0;
        private static int nNum_TG_CA = 0;
        private static int nNum_CG_CG = 0;

        /// <summary>
        /// Rebuilt on each call; its text becomes the new OligoSequence.
        /// </summary>
        private static StringBuilder strBaseSeqWithSpaces;

        // Nearest neighbor constants
        private static readonly double dDeltaH_AA_TT = -8.0;
        /// <summary>
        /// Enthalpy per pooled neighbor pair. The sum is multiplied by 1000 in the melting point
        /// formula before being divided by the entropy terms.
        /// </summary>
        private static readonly double dDeltaH_AG_CT = -6.6;
        private static readonly double dDeltaH_AT_AT = -5.6;
        private static readonly double dDeltaH_AC_GT = -9.4;
        private static readonly double dDeltaH_GA_TC = -8.8;
        private static readonly double dDeltaH_GG_CC = -10.9;
        private static readonly double dDeltaH_GC_GC = -10.5;
        private static readonly double dDeltaH_TA_TA = -6.6;
        private static readonly double dDeltaH_TG_CA = -8.2;
        private static readonly double dDeltaH_CG_CG = -11.8;
        /// <summary>
        /// Entropy per pooled neighbor pair. The sum goes unscaled into the denominator, next to
        /// the -10.8 term and the 1.987 ln term.
        /// </summary>
        private static readonly double dDeltaS_AA_TT = -21.9;
        private static readonly double dDeltaS_AG_CT = -16.4;
        private static readonly double dDeltaS_AT_AT = -15.2;
        private static readonly double dDeltaS_AC_GT = -25.5;
        private static readonly double dDeltaS_GA_TC = -23.5;
        private static readonly double dDeltaS_GG_CC = -28.4;
        private static readonly double dDeltaS_GC_GC = -26.4;
        private static readonly double dDeltaS_TA_TA = -18.4;
        private static readonly double dDeltaS_TG_CA = -21.0;
        private static readonly double dDeltaS_CG_CG = -29.0;


        // Straight port of OligoCalc to C# from Javascript
        // -----

        // Set OligoSequence, NucleicAcidType and the other input properties before calling
        public static void CalculateOligoProperties()
        {
            int iCounter = 0;
            char cThisChar;
            // Reset so that no base is carried over from a previous call. 'X' matches no case, so
            // the first base forms no pair.
            cPreviousChar = 'X';

            // Uppercasing first lets lower-case input pass the base checks below.
            strBaseSequence = strBaseSequence.ToUpper();

            // Cut the sequence off at the first character that is not a valid base
            // (T is not valid for RNA, U is not valid for DNA)
            for (iCounter = 0; iCounter < strBaseSequence.Length; iCounter++)
            {
                cThisChar = strBaseSequence[iCounter];
                switch (cThisChar)
                {
                    case ' ': // allow space
                    case 'A': // allow A
                    case 'C': // allow C
                    case 'G': // allow G
                        break;
                    // T is kept for DNA and for any type string other than exactly RNA.
                    case 'T': // Only allow for DNA
                        if (strNucleicAcidType == "RNA")
                        {
                            // Remove with a single index drops everything from that position on.
                            // The length then equals iCounter, so the loop ends after this pass.
                            if (iCounter >= 0)
                                strBaseSequence = strBaseSequence.Remove(iCounter);
                        }
                        break;
                    case 'U': // Only allow for RNA
                        if (strNucleicAcidType == "DNA")
                        {
                            if (iCounter >= 0)
                                strBaseSequence = strBaseSequence.Remove(iCounter);
                        }
                        break;
                    // A backspace truncates at the base before it, stepping back over one space
                    // directly before it as well. "ACG\b" and "ACG \b" both leave "AC"; a
                    // backspace at index 0 empties the sequence.
                    case '\b': // backspace
                        if (iCounter >= 1)
                        {
                            if (strBaseSequence[iCounter - 1] == ' ')
                                --iCounter;
                            strBaseSequence = strBaseSequence.Remove(iCounter - 1);
                        }
                        else
                            strBaseSequence = strBaseSequence.Remove(0);
                        break;
                    // Any other character, such as a digit or punctuation, ends the sequence
                    // there, so "AC-GT" becomes "AC".
                    default:
                        if (iCounter >= 0)
                            strBaseSequence = strBaseSequence.Remove(iCounter);
                        break;
                }
            }

            // The counts are static, so they must be cleared or they would accumulate across
            // calls.
            nNumA = 0;
            nNumC = 0;
            nNumG = 0;
            nNumT = 0;
            nNumU = 0;

            nNum_AA_TT = 0;
            nNum_AG_CT = 0;
            nNum_AT_AT = 0;
            nNum_AC_GT = 0;
            nNum_GA_TC = 0;
            nNum_GG_CC = 0;
            nNum_GC_GC = 0;
            nNum_TA_TA = 0;
            nNum_TG_CA = 0;
            nNum_CG_CG = 0;

            // Spaces fall to default and leave cPreviousChar untouched, so a pair split by a
            // grouping space still counts.
            foreach (char cBase in strBaseSequence)
            {
                // Each base increments its own count and the pooled pair formed with the base
                // before it. "ACG" gives one AC_GT (C after A) and one CG_CG (G after C).
                switch (cBase)
                {
                    case 'A':
                        ++nNumA;
                        switch (cPreviousChar)
                        {
                            case 'A':
                                ++nNum_AA_TT;
                                break;
                            case 'C':
                                ++nNum_TG_CA;
                                break;
                            case 'G':
                                ++nNum_GA_TC;
                                break;
                            case 'T':
                                ++nNum_TA_TA;
                                break;
                        }
                        cPreviousChar = 'A';
                        break;
                    case 'C':
                        ++nNumC;
                        switch (cPreviousChar)
                        {
                            case 'A':
                                ++nNum_AC_GT;
                                break;
                            case 'C':
                                ++nNum_GG_CC;
                                break;
                            case 'G':
                                ++nNum_GC_GC;
                                break;
                            case 'T':
                                ++nNum_GA_TC;
                                break;
                        }
                        cPreviousChar = 'C';
                        break;
                    case 'G':
                        ++nNumG;
                        switch (cPreviousChar)
                        {
                            case 'A':
                                ++nNum_AG_CT;
                                break;
                            case 'C':
                                ++nNum_CG_CG;
                                break;
                            case 'G':
                                ++nNum_GG_CC;
                                break;
                            case 'T':
                                ++nNum_TG_CA;
                                break;
                        }
                        cPreviousChar = 'G';
                        break;
                    case 'T':
                        ++nNumT;
                        switch (cPreviousChar)
                        {
                            case 'A':
                                ++nNum_AT_AT;
                                break;
                            case 'C':
                                ++nNum_AG_CT;
                                break;
                            case 'G':
                                ++nNum_AC_GT;
                                break;
                            case 'T':
                                ++nNum_AA_TT;
                                break;
                        }
                        cPreviousChar = 'T';
                        break;
                    // U adds to nNumU only and adds to none of the pair counters.
                    case 'U':
                        ++nNumU;
                        break;
                    default:
                        break;
                }
            }

            // Total number of bases
            nTotalNumBases = nNumA + nNumC + nNumG + nNumT + nNumU;

            // Remove spaces and add a space every 3 characters
            strBaseSeqWithSpaces = new StringBuilder();
            // Spaces are removed and one space is inserted after every third base, except after
            // the last character. "ACGTAC" becomes "ACG TAC" and "ACGT" becomes "ACG T".
            int jCount = 0;
            int iLength = strBaseSequence.Length;
            for (iCounter = 0; iCounter < iLength; iCounter++)
            {
                cThisChar = strBaseSequence[iCounter];
                if (cThisChar != ' ')
                {
                    strBaseSeqWithSpaces.Append(cThisChar);
                    jCount++;
                    if ((jCount % 3 == 0) && (iCounter < (iLength - 1)))
                        strBaseSeqWithSpaces.Append(' ');
                }
            }
            // OligoSequence now returns this grouped text. A later call reprocesses it, and that
            // works because spaces pass the cleaning step.
            strBaseSequence = strBaseSeqWithSpaces.ToString();

            // Calculate percent GC
            dPercentGC = 0;
            // The guard avoids dividing by zero for an empty sequence.
            if (nTotalNumBases > 0)
                dPercentGC = ((nNumG + nNumC) * 100.0) / nTotalNumBases;

            // Compute molecular weight and extinction coefficient
            dMolecularWeight = 0;
            lExtinctionCoefficient = 0;
            dConcentrationFactor = 0;
            // With no bases, the weight, coefficient and factor all stay 0.
            if (nTotalNumBases > 0)
            {
                // The type strings are compared exactly and with case, so any other value also
                // leaves these results at 0.
                if (strNucleicAcidType == "DNA")
                {
                    if (!fDoubleStranded)
                    {
                        // "ACGT" gives 313.21 + 304.2 + 289.18 + 329.21 - 61.96 = 1173.84.
                        // Phosphorylated adds 79.
                        dMolecularWeight = (nNumA * 313.21) + (nNumT * 304.2) + (nNumC * 289.18) + (nNumG * 329.21) - 61.96;
                        if (fPhosphorylated)
                            dMolecularWeight += 79.0;

                        // This passes the grouped text; its spaces keep the previous base, so they
                        // split no pairs. For "ACGT" the result is 21200 + 18000 + 20000 - 7400 -
                        // 11500 = 40300.
                        lExtinctionCoefficient = CalculateExtinctionCoefficient(strBaseSequence);
                    }
                    else
                    {
                        // Calculate weight of ss molecule
                        double dWeightDS = (nNumA * 313.21) + (nNumT * 304.2) + (nNumC * 289.18) + (nNumG * 329.21) - 61.96;
                        // The complement strand swaps A with T and C with G, so its weight uses
                        // the same masses with those counts exchanged.
                        double dWeightRC = (nNumT * 313.21) + (nNumA * 304.2) + (nNumG * 289.18) + (nNumC * 329.21) - 61.96;
                        if (fPhosphorylated)
                        {
                            dWeightDS += 79.0;
                            dWeightRC += 79.0;
                        }
                        // "ACGT" is its own reverse complement, so double stranded it weighs
                        // 1173.84 twice, which is 2347.68.
                        dMolecularWeight = dWeightDS + dWeightRC;

                        // Calculate extinction coefficient of ds molecule
                        lExtinctionCoefficient = CalculateExtinctionCoefficient(strBaseSequence);

                        // Reverse and complement base sequence
                        char[] cStrArray = strBaseSequence.ToCharArray();
                        // Reversing and then complementing builds the partner strand in 5' to 3'
                        // order, so its pairs are read in their own direction. The grouping spaces
                        // are dropped, so they cannot shift which bases count as terminal.
                        Array.Reverse(cStrArray);
                        string strReverseSeq = new string(cStrArray).Replace(" ", "");
                        int jCounter = 0;
                        // foreach enumerates the string instance captured when the loop starts.
                        // Reassigning strReverseSeq inside does not change the characters visited,
                        // so no base is complemented twice.
                        foreach (char cBase in strReverseSeq)
                        {
                            switch (cBase)
                            {
                                case 'A':
                                    // Remove followed by Insert at the same index keeps the length
                                    // unchanged, so jCounter stays in step with the foreach
                                    // position.
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "T");
                                    break;
                                case 'C':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "G");
                                    break;
                                case 'G':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "C");
                                    break;
                                case 'T':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "A");
                                    break;
                            }
                            // Advanced for every character, so it always indexes the character
                            // just read.
                            ++jCounter;
                        }
                        // Sum extinction coefficient of complementary strand
                        lExtinctionCoefficient += CalculateExtinctionCoefficient(strReverseSeq);
                    }
                }
                else if (strNucleicAcidType == "RNA")
                {
                    // Mirrors the DNA branch, with RNA masses, a +159.0 term per strand and U in
                    // place of T.
                    if (!fDoubleStranded)
                    {
                        // "ACGU" gives 329.21 + 306.17 + 305.18 + 345.21 + 159.0 = 1444.77.
                        // Phosphorylated adds 79 and takes precedence over TriPhosphorylated.
                        dMolecularWeight = (nNumA * 329.21) + (nNumU * 306.17) + (nNumC * 305.18) + (nNumG * 345.21) + 159.0;
                        if (fPhosphorylated)
                            dMolecularWeight += 79.0;
                        else if (fTriPhosphorylated)
                            dMolecularWeight += 159.0;

                        lExtinctionCoefficient = CalculateExtinctionCoefficient(strBaseSequence);
                    }
                    else
                    {
                        // Calculate weight of ss molecule
                        double dWeightDS = (nNumA * 329.21) + (nNumU * 306.17) + (nNumC * 305.18) + (nNumG * 345.21) + 159.0;
                        // The complement strand swaps A with U and C with G, so the masses are
                        // applied with those counts exchanged.
                        double dWeightRC = (nNumU * 329.21) + (nNumA * 306.17) + (nNumG * 305.18) + (nNumC * 345.21) + 159.0;
                        if (fPhosphorylated)
                        {
                            dWeightDS += 79.0;
                            dWeightRC += 79.0;
                        }
                        else if (fTriPhosphorylated)
                        {
                            dWeightDS += 159.0;
                            dWeightRC += 159.0;
                        }
                        dMolecularWeight = dWeightDS + dWeightRC;

                        // Calculate extinction coefficient of ds molecule
                        lExtinctionCoefficient = CalculateExtinctionCoefficient(strBaseSequence);

                        // Reverse and complement base sequence
                        char[] cStrArray = strBaseSequence.ToCharArray();
                        Array.Reverse(cStrArray);
                        // As in the DNA branch, the grouping spaces are dropped before
                        // complementing; A maps to U and U to A.
                        string strReverseSeq = new string(cStrArray).Replace(" ", "");
                        int jCounter = 0;
                        foreach (char cBase in strReverseSeq)
                        {
                            switch (cBase)
                            {
                                case 'A':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "U");
                                    break;
                                case 'C':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "G");
                                    break;
                                case 'G':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "C");
                                    break;
                                case 'U':
                                    strReverseSeq = strReverseSeq.Remove(jCounter, 1);
                                    strReverseSeq = strReverseSeq.Insert(jCounter, "A");
                                    break;
                            }
                            ++jCounter;
                        }
                        // Sum extinction coefficient of complementary strand
                        lExtinctionCoefficient += CalculateExtinctionCoefficient(strReverseSeq);
                    }
                }
            }

            // Post-processing (separated from main section of calculation)
            if (lExtinctionCoefficient > 0)
            {
                // Only a positive coefficient is divided by. For single-stranded DNA "ACGT",
                // 1173.84 * 1000 / 40300 gives about 29.13.
                double dModWeight = 0.0;
                if (fModification)
                    dModWeight = dModificationWeight;
                dConcentrationFactor = (((dMolecularWeight + dModWeight) * 1000) / lExtinctionCoefficient);
            }
            // If the cation molarity is zero or negative, this block is skipped and the value from
            // the previous call remains.
            if (dCationMolarity > 0)
            {
                // [Na+] corrected melting point
                if (nTotalNumBases < 14)
                {
                    // This branch is for fewer than 14 bases. It uses 2 degrees per A/T/U and 4 per
                    // G/C, corrected relative to 50 mM salt. At exactly 0.05 M the log terms
                    // cancel, so "ACGT" gives 2*2 + 4*2 = 12.
                    dSaltAdjustedMeltingPoint = ((nNumA + nNumT + nNumU) * 2) + ((nNumG + nNumC) * 4)
                        - 16.6 * Math.Log10(0.05) + 16.6 * Math.Log10(dCationMolarity);
                }
                else if (nTotalNumBases < 50)
                {
                    // Used for 14 to 49 bases. For 20 bases with 10 G or C at 0.05 M: 100.5 + 20.5
                    // - 41 - 21.60 gives about 58.40.
                    dSaltAdjustedMeltingPoint = 100.5 + (41.0 * (nNumG + nNumC) / nTotalNumBases)
                        - (820.0 / nTotalNumBases) + 16.6 * Math.Log10(dCationMolarity);
                }
                else
                {
                    // Used for 50 or more bases; this is the only branch that applies
                    // PercentFormamide.
                    dSaltAdjustedMeltingPoint = 81.5 + (41.0 * (nNumG + nNumC) / nTotalNumBases)
                        - (500.0 / nTotalNumBases) + 16.6 * Math.Log10(dCationMolarity)
                        - 0.62 * dPercentFormamide;
                }
            }

            // Nearest neighbor method
            double DeltaH = (nNum_AA_TT * dDeltaH_AA_TT)
                + (nNum_AG_CT * dDeltaH_AG_CT)
                + (nNum_AT_AT * dDeltaH_AT_AT)
                + (nNum_AC_GT * dDeltaH_AC_GT)
                + (nNum_GA_TC * dDeltaH_GA_TC)
                + (nNum_GG_CC * dDeltaH_GG_CC)
                + (nNum_GC_GC * dDeltaH_GC_GC)
                + (nNum_TA_TA * dDeltaH_TA_TA)
                + (nNum_TG_CA * dDeltaH_TG_CA)
                + (nNum_CG_CG * dDeltaH_CG_CG);
            // Both sums use the pooled pair counts, so a single base, or a sequence of only U,
            // contributes 0 to them.
            double DeltaS = (nNum_AA_TT * dDeltaS_AA_TT)
                + (nNum_AG_CT * dDeltaS_AG_CT)
                + (nNum_AT_AT * dDeltaS_AT_AT)
                + (nNum_AC_GT * dDeltaS_AC_GT)
                + (nNum_GA_TC * dDeltaS_GA_TC)
                + (nNum_GG_CC * dDeltaS_GG_CC)
                + (nNum_GC_GC * dDeltaS_GC_GC)
                + (nNum_TA_TA * dDeltaS_TA_TA)
                + (nNum_TG_CA * dDeltaS_TG_CA)
                + (nNum_CG_CG * dDeltaS_CG_CG);

            // Both molarities must be positive because each goes into a logarithm. Otherwise the
            // previous result is kept.
            if ((dCationMolarity > 0) && (dOligoMolarity > 0))
            {
                // Enthalpy times 1000, divided by the entropy terms, gives kelvin; subtracting
                // 273.15 gives Celsius before the salt term is added. With no pairs the numerator
                // is 0, so the result is -273.15 plus the salt term.
                dNearestNeighborMeltingPoint = ((((DeltaH * 1000) /
                    (-10.8 + DeltaS + (1.987 * Math.Log(dOligoMolarity / 4, Math.E)))) - 273.15
                    + (16.6 * Math.Log10(dCationMolarity))));
            }
        }

        // Calculate Extinction Coefficient
        public static long CalculateExtinctionCoefficient(string strOligoSequence)
        {
            // These locals hide the static cPreviousChar and lExtinctionCoefficient, so the
            // caller's running state is left alone. The method still reads the static
            // NucleicAcidType to choose its tables.
            char cPreviousChar = 'X';
            long lExtinctionCoefficient = 0;

            // Counts of single-base values to subtract. Each is the earlier base of a pair found
            // at the third character or later, which means every base except the first and last.
            long nA = 0;
            long nC = 0;
            long nG = 0;
            long nT = 0;
            long nU = 0;

            // Pair counters, named by first then second base in reading order.
            long nAA = 0;
            long nAC = 0;
            long nAG = 0;
            long nAT = 0;
            long nAU = 0;
            long nCA = 0;
            long nCC = 0;
            long nCG = 0;
            long nCT = 0;
            long nCU = 0;
            long nGA = 0;
            long nGC = 0;
            long nGG = 0;
            long nGT = 0;
            long nGU = 0;
            long nTA = 0;
            long nTC = 0;
            long nTG = 0;
            long nTT = 0;
            long nUA = 0;
            long nUC = 0;
            long nUG = 0;
            long nUU = 0;

            // A one-base sequence returns its single-base value. A character the switch does not
            // match falls through to the loop, which finds no pairs and returns 0; an empty string
            // also returns 0.
            if (strOligoSequence.Length == 1)
            {
                // Single base
                if (strNucleicAcidType == "DNA")
                {
                    switch (strOligoSequence[0])
                    {
                        case 'A':
                            return ldA;
                        case 'C':
                            return ldC;
                        case 'G':
                            return ldG;
                        case 'T':
                            return ldT;
                    }
                }
                else if (strNucleicAcidType == "RNA")
                {
                    switch (strOligoSequence[0])
                    {
                        case 'A':
                            return lrA;
                        case 'C':
                            return lrC;
                        case 'G':
                            return lrG;
                        case 'U':
                            return lrU;
                    }
                }
            }

            // iSequenceCounter counts every character read, spaces included, and decides when the
            // interior-base subtraction starts.
            int iSequenceCounter = 0;
            int iLenCurrSeq = strOligoSequence.Length;
            if (strNucleicAcidType == "DNA")
            {
                foreach (char cCurrentChar in strOligoSequence)
                {
                    if (iSequenceCounter < iLenCurrSeq)
                    {
                        switch (cCurrentChar)
                        {
                            case 'A':
                                // For "ACG": at C only AC is counted. At G, C is counted as
                                // interior and CG as a pair, giving 21200 + 18000 - 7400 = 31800.
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        // From the third character on, the earlier base is shared
                                        // by two pairs, so its single-base value is subtracted
                                        // once to avoid counting it twice.
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAA;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCA;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGA;
                                        break;
                                    case 'T':
                                        if (iSequenceCounter >= 2)
                                            ++nT;
                                        ++nTA;
                                        break;
                                }
                                cPreviousChar = 'A';
                                break;
                            case 'C':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAC;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCC;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGC;
                                        break;
                                    case 'T':
                                        if (iSequenceCounter >= 2)
                                            ++nT;
                                        ++nTC;
                                        break;
                                }
                                cPreviousChar = 'C';
                                break;
                            case 'G':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAG;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCG;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGG;
                                        break;
                                    case 'T':
                                        if (iSequenceCounter >= 2)
                                            ++nT;
                                        ++nTG;
                                        break;
                                }
                                cPreviousChar = 'G';
                                break;
                            case 'T':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAT;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCT;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGT;
                                        break;
                                    case 'T':
                                        if (iSequenceCounter >= 2)
                                            ++nT;
                                        ++nTT;
                                        break;
                                }
                                cPreviousChar = 'T';
                                break;
                        }
                        // Characters outside the switch, such as spaces, still advance this
                        // counter but leave cPreviousChar unchanged.
                        ++iSequenceCounter;
                    }
                }
                // Calculate total extinction coefficient
                //    1 M at 260 nm, 1 cm path length (these are what the constants above are scaled against)
                lExtinctionCoefficient = ((nAA * ldAdA) + (nAC * ldAdC) + (nAG * ldAdG) + (nAT * ldAdT) + (nCA * ldCdA)
                    + (nCC * ldCdC) + (nCG * ldCdG) + (nCT * ldCdT) + (nGA * ldGdA) + (nGC * ldGdC) + (nGG * ldGdG)
                    + (nGT * ldGdT) + (nTA * ldTdA) + (nTC * ldTdC) + (nTG * ldTdG) + (nTT * ldTdT))
                    - ((nA * ldA) + (nC * ldC) + (nG * ldG) + (nT * ldT));
            }
            else if (strNucleicAcidType == "RNA")
            {
                // Same walk as the DNA branch with U in place of T. A T met here is passed over
                // like a space.
                foreach (char cCurrentChar in strOligoSequence)
                {
                    if (iSequenceCounter < iLenCurrSeq)
                    {
                        switch (cCurrentChar)
                        {
                            case 'A':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAA;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCA;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGA;
                                        break;
                                    case 'U':
                                        if (iSequenceCounter >= 2)
                                            ++nU;
                                        ++nUA;
                                        break;
                                }
                                cPreviousChar = 'A';
                                break;
                            case 'C':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAC;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCC;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGC;
                                        break;
                                    case 'U':
                                        if (iSequenceCounter >= 2)
                                            ++nU;
                                        ++nUC;
                                        break;
                                }
                                cPreviousChar = 'C';
                                break;
                            case 'G':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAG;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCG;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGG;
                                        break;
                                    case 'U':
                                        if (iSequenceCounter >= 2)
                                            ++nU;
                                        ++nUG;
                                        break;
                                }
                                cPreviousChar = 'G';
                                break;
                            case 'U':
                                switch (cPreviousChar)
                                {
                                    case 'A':
                                        if (iSequenceCounter >= 2)
                                            ++nA;
                                        ++nAU;
                                        break;
                                    case 'C':
                                        if (iSequenceCounter >= 2)
                                            ++nC;
                                        ++nCU;
                                        break;
                                    case 'G':
                                        if (iSequenceCounter >= 2)
                                            ++nG;
                                        ++nGU;
                                        break;
                                    case 'U':
                                        if (iSequenceCounter >= 2)
                                            ++nU;
                                        ++nUU;
                                        break;
                                }
                                cPreviousChar = 'U';
                                break;
                        }
                        ++iSequenceCounter;
                    }
                }
                // Calculate total extinction coefficient
                lExtinctionCoefficient = ((nAA * lrArA) + (nAC * lrArC) + (nAG * lrArG) + (nAU * lrArU) + (nCA * lrCrA)
                    + (nCC * lrCrC) + (nCG * lrCrG) + (nCU * lrCrU) + (nGA * lrGrA) + (nGC * lrGrC) + (nGG * lrGrG)
                    + (nGU * lrGrU) + (nUA * lrUrA) + (nUC * lrUrC) + (nUG * lrUrG) + (nUU * lrUrU))
                    - ((nA * lrA) + (nC * lrC) + (nG * lrG) + (nU * lrU));
            }
            // Stays 0 when the type is neither DNA nor RNA, or when a multi-character sequence
            // contains no pair.
            return lExtinctionCoefficient;
        }

        // Properties
        public static string OligoSequence
        {
            // Once CalculateOligoProperties has run, this returns the uppercased, truncated and
            // grouped sequence rather than the text that was set.
            get { return strBaseSequence; }
            set { strBaseSequence = value; }
        }

        public static string NucleicAcidType
        {
            // Compared exactly against "DNA" and "RNA" by both methods. Any other value gives zero
            // weight and coefficient and truncates nothing at T or U.
            get { return strNucleicAcidType; }
            set { strNucleicAcidType = value; }
        }

        public static string NucleicAcidTypeValidated
        {
            get { return strNucleicAcidTypeValidated; }
            set { strNucleicAcidTypeValidated = value; }
        }

        public static bool Phosphorylated
        {
            // Adds 79 to each strand's weight on both the DNA and the RNA paths.
            get { return fPhosphorylated; }
            set { fPhosphorylated = value; }
        }

        public static bool TriPhosphorylated
        {
            get { return fTriPhosphorylated; }
            set { fTriPhosphorylated = value; }
        }

        public static bool DoubleStranded
        {
            get { return fDoubleStranded; }
            set { fDoubleStranded = value; }
        }

        public static bool Modification
        {
            get { return fModification; }
            set { fModification = value; }
        }

        public static double ModificationWeight
        {
            get { return dModificationWeight; }
            set { dModificationWeight = value; }
        }

        public static double OligoMolarity   // in M
        {
            get { return dOligoMolarity; }
            set { dOligoMolarity = value; }
        }

        public static double CationMolarity  // in M
        {
            get { return dCationMolarity; }
            set { dCationMolarity = value; }
        }

        public static double PercentFormamide
        {
            get { return dPercentFormamide; }
            set { dPercentFormamide = value; }
        }

        public static double MolecularWeight
        {
            get
            {
                // The getter adds ModificationWeight when Modification is true, while the setter
                // stores the raw value. Setting 1000 with a modification weight of 50 therefore
                // reads back 1050.
                double dModWeight = 0.0;
                if (Modification)
                    dModWeight = ModificationWeight;
                return dMolecularWeight + dModWeight;
            }
            set { dMolecularWeight = value; }
        }

        public static long ExtinctionCoefficient
        {
            get { return lExtinctionCoefficient; }
            // Values set here are overwritten, because each calculation resets the coefficient
            // before recomputing it.
            set { lExtinctionCoefficient = value; }
        }

        public static double PercentGC
        {
            get { return dPercentGC; }
            set { dPercentGC = value; }
        }

        public static double ConcentrationFactor
        {
            get { return dConcentrationFactor; }
            set { dConcentrationFactor = value; }
        }

        public static double SaltAdjustedMeltingPoint
        {
            // Keeps its previous value when CationMolarity is not positive.
            get { return dSaltAdjustedMeltingPoint; }
            set { dSaltAdjustedMeltingPoint = value; }
        }

        public static double NearestNeighborMeltingPoint
        {
            get { return dNearestNeighborMeltingPoint; }
            set { dNearestNeighborMeltingPoint = value; }
        }

        public static int TotalNumBases
        {
            // Setting this changes neither the stored sequence nor the per-base counts; the next
            // calculation recomputes it.
            get { return nTotalNumBases; }
            set { nTotalNumBases = value; }
        }

        public static int NumA
        {
            // The base counts cover only the truncated sequence, so characters after the first
            // invalid one are not counted.
            get { return nNumA; }
            set { nNumA = value; }
        }

        public static int NumC
        {
            get { return nNumC; }
            set { nNumC = value; }
        }

        public static int NumG
        {
            get { return nNumG; }
            set { nNumG = value; }
        }

        public static int NumT
        {
            get { return nNumT; }
            set { nNumT = value; }
        }

        public static int NumU
        {
            get { return nNumU; }
            set { nNumU = value; }
        }
    }

}
