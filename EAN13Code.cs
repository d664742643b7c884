/*
 * Decodes a sequence of 59 bar and space widths, each 1 to 4, into a 13-digit EAN-13 string.
 * TryParse checks the guard patterns and matches each 4-width group against the digit tables
 * through a compact base-4 key. It then derives the leading digit from which left groups use L or
 * G patterns, and verifies the check digit. The lookup tables are static and built once, and the
 * reversed tables are derived from the forward ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteLor.Applications.Koala
{
    public class EAN13Code
    {
        /// <summary>
        /// Static initializers run in declaration order, so the Encoding tables must stay above the
        /// Reversed tables built from them, and ReversedG and ReversedL must stay above ReversedLG.
        /// Moving one of them lower would hand a null table to ToDictionary and make type
        /// initialization fail.
        /// </summary>
        private static readonly Dictionary<char, int[]> EncodingG = InitializeEncodingG();
        private static readonly Dictionary<char, int[]> EncodingL = InitializeEncodingL();
        private static readonly Dictionary<char, int[]> EncodingR = InitializeEncodingR();

        private static readonly Dictionary<int, char> ReversedG = InitializeReversedG();
        private static readonly Dictionary<int, char> ReversedL = InitializeReversedL();
        private static readonly Dictionary<int, char> ReversedR = InitializeReversedR();
        private static readonly Dictionary<int, char> ReversedLG = InitializeReversedLG();

        /// <summary>
        /// For the same reason, FirstGroupTypes must stay above ReversedFirstGroupTypes.
        /// </summary>
        private static readonly Dictionary<char, bool[]> FirstGroupTypes = InitializeFirstGroupTypes();
        private static readonly Dictionary<int, char> ReversedFirstGroupTypes = InitializeReversedFirstGroupTypes();

        public string Digits { get; set; }

        /// <summary>
        /// Succeeds only when every check passes: widths of 1 at positions 0-2, 27-31 and 56-58, a
        /// valid R pattern in each right group, an L or G pattern in each left group, a known L/G
        /// parity pattern and a matching check digit. On any failure, code is set to null.
        /// </summary>
        public static bool TryParse(IList<int> bars, out EAN13Code code)
        {
            if (bars != null
                && bars.Count == 59
                && bars.All(c => c <= 4 && c >= 1)
                && bars.Take(3).All(c => c == 1)
                && bars.Skip(56).All(c => c == 1)
                && bars.Skip(27).Take(5).All(c => c == 1)
                && Enumerable.Range(0, 6).All(offset => IsValidR(bars.Skip(offset * 4 + 32).Take(4).ToArray())))
            {
                // Left digits start at positions 3, 7, 11, 15, 19 and 23, and right digits at 32,
                // 36, 40, 44, 48 and 52, with four widths each.
                List<int> parts = Enumerable.Range(0, 6).Select(offset => ReduceDigitRepresentation(bars.Skip(offset * 4 + 3).Take(4).ToArray())).ToList();
                if (parts.All(c => ReversedLG.ContainsKey(c)))
                {
                    // A true flag marks a left group in L form and a false flag one in G form; the
                    // pattern of six flags selects the leading digit.
                    bool[] firstGroupTypes = parts.Select(c => ReversedL.ContainsKey(c)).ToArray();
                    if (ReversedFirstGroupTypes.ContainsKey(ReduceFirstGroupTypesRepresentation(firstGroupTypes)))
                    {
                        IEnumerable<int> values = Enumerable.Range(0, 6).Select(offset => ReduceDigitRepresentation(bars.Skip(offset * 4 + 32).Take(4).ToArray()));
                        List<char> valueCharacters = new List<char>();
                        valueCharacters.Add(ReversedFirstGroupTypes[ReduceFirstGroupTypesRepresentation(firstGroupTypes)]);
                        valueCharacters.AddRange(parts.Select(c => ReversedLG[c]));
                        valueCharacters.AddRange(values.Select(c => ReversedR[c]));
                        IEnumerable<int> digits = valueCharacters.Select(c => int.Parse(c.ToString()));
                        // Weights alternate 1 and 3 over the first 12 digits; a sum of 57 gives a
                        // check digit of (10 - 7) % 10 = 3, and a sum of 60 gives 0.
                        int weightedSum = digits.Take(12).Select((c, i) => i % 2 == 0 ? c : c * 3).Sum();
                        int checkDigit = (10 - weightedSum % 10) % 10;
                        if (digits.Last() == checkDigit)
                        {
                            code = new EAN13Code { Digits = new string(valueCharacters.ToArray()) };
                            return true;
                        }
                    }
                }
            }

            code = null;
            return false;
        }

        private static bool IsValidLG(int[] value)
        {
            return EncodingL.Any(c => c.Value.SequenceEqual(value)) || EncodingG.Any(c => c.Value.SequenceEqual(value));
        }

        private static bool IsValidR(int[] value)
        {
            return EncodingR.Any(c => c.Value.SequenceEqual(value));
        }

        /// <summary>
        /// Each G pattern is the L pattern of the same digit reversed (L 0 is 3,2,1,1 and G 0 is
        /// 1,1,2,3), and no G pattern equals any L pattern, so merging ReversedG and ReversedL into
        /// ReversedLG has no duplicate key.
        /// </summary>
        private static Dictionary<char, int[]> InitializeEncodingG()
        {
            return new Dictionary<char, int[]>
            {
                { '0', new[] { 1, 1, 2, 3 } },
                { '1', new[] { 1, 2, 2, 2 } },
                { '2', new[] { 2, 2, 1, 2 } },
                { '3', new[] { 1, 1, 4, 1 } },
                { '4', new[] { 2, 3, 1, 1 } },
                { '5', new[] { 1, 3, 2, 1 } },
                { '6', new[] { 4, 1, 1, 1 } },
                { '7', new[] { 2, 1, 3, 1 } },
                { '8', new[] { 3, 1, 2, 1 } },
                { '9', new[] { 2, 1, 1, 3 } }
            };
        }

        private static Dictionary<char, int[]> InitializeEncodingL()
        {
            return new Dictionary<char, int[]>
            {
                { '0', new[] { 3, 2, 1, 1 } },
                { '1', new[] { 2, 2, 2, 1 } },
                { '2', new[] { 2, 1, 2, 2 } },
                { '3', new[] { 1, 4, 1, 1 } },
                { '4', new[] { 1, 1, 3, 2 } },
                { '5', new[] { 1, 2, 3, 1 } },
                { '6', new[] { 1, 1, 1, 4 } },
                { '7', new[] { 1, 3, 1, 2 } },
                { '8', new[] { 1, 2, 1, 3 } },
                { '9', new[] { 3, 1, 1, 2 } }
            };
        }

        /// <summary>
        /// R uses the same widths as L, so ReversedR and ReversedL map each key to the same digit.
        /// </summary>
        private static Dictionary<char, int[]> InitializeEncodingR()
        {
            return new Dictionary<char, int[]>
            {
                { '0', new[] { 3, 2, 1, 1 } },
                { '1', new[] { 2, 2, 2, 1 } },
                { '2', new[] { 2, 1, 2, 2 } },
                { '3', new[] { 1, 4, 1, 1 } },
                { '4', new[] { 1, 1, 3, 2 } },
                { '5', new[] { 1, 2, 3, 1 } },
                { '6', new[] { 1, 1, 1, 4 } },
                { '7', new[] { 1, 3, 1, 2 } },
                { '8', new[] { 1, 2, 1, 3 } },
                { '9', new[] { 3, 1, 1, 2 } }
            };
        }

        /// <summary>
        /// For each leading digit, whether each of the six left digits is in L form (true) or G
        /// form (false); the first flag is true for every digit.
        /// </summary>
        private static Dictionary<char, bool[]> InitializeFirstGroupTypes()
        {
            return new Dictionary<char, bool[]>
            {
                { '0', new[] { true, true, true, true, true, true } },
                { '1', new[] { true, true, false, true, false, false } },
                { '2', new[] { true, true, false, false, true, false } },
                { '3', new[] { true, true, false, false, false, true } },
                { '4', new[] { true, false, true, true, false, false } },
                { '5', new[] { true, false, false, true, true, false } },
                { '6', new[] { true, false, false, false, true, true } },
                { '7', new[] { true, false, true, false, true, false } },
                { '8', new[] { true, false, true, false, false, true } },
                { '9', new[] { true, false, false, true, false, true } }
            };
        }

        private static Dictionary<int, char> InitializeReversedFirstGroupTypes()
        {
            // Keys are flag bitmasks; for example, digit 1's flags give 1 + 2 + 8 = 11.
            return FirstGroupTypes.ToDictionary(c => ReduceFirstGroupTypesRepresentation(c.Value), c => c.Key);
        }

        private static Dictionary<int, char> InitializeReversedG()
        {
            return InitializeReversed(EncodingG);
        }

        private static Dictionary<int, char> InitializeReversedL()
        {
            return InitializeReversed(EncodingL);
        }

        private static Dictionary<int, char> InitializeReversedR()
        {
            return InitializeReversed(EncodingR);
        }

        private static Dictionary<int, char> InitializeReversedLG()
        {
            return ReversedG.Concat(ReversedL).ToDictionary(c => c.Key, c => c.Value);
        }

        private static Dictionary<int, char> InitializeReversed(Dictionary<char, int[]> original)
        {
            return original.ToDictionary(c => ReduceDigitRepresentation(c.Value), c => c.Key);
        }

        /// <summary>
        /// Packs four widths of 1 to 4 into one base-4 number from 0 to 255; for example, 3,2,1,1
        /// gives 2*64 + 1*16 = 144. The 1-to-4 range check in TryParse keeps different width groups
        /// from mapping to the same key.
        /// </summary>
        private static int ReduceDigitRepresentation(int[] weights)
        {
            return (weights[0] - 1) * 64 + (weights[1] - 1) * 16 + (weights[2] - 1) * 4 + (weights[3] - 1);
        }

        /// <summary>
        /// Sets bit i when flag i is true, so the first flag becomes the lowest bit.
        /// </summary>
        private static int ReduceFirstGroupTypesRepresentation(bool[] types)
        {
            int value = 0;
            int multiplier = 1;
            foreach (bool type in types)
            {
                if (type)
                {
                    value |= multiplier;
                }

                multiplier *= 2;
            }
            return value;
        }
    }
}
