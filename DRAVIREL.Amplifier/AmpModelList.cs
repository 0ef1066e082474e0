/*
 * Maps amplifier model strings to the command syntax (CommandSetType) that Amplifier uses to talk
 * to them. The table is static, so every instance shares it. Constructing one, as
 * Amplifier.SetModel and GetValidModels do on each call, costs nothing beyond the object itself.
 * GetCommandSet answers a lookup and falls back to LONG_RF_MAN for names not in the table.
 * GetAllModels exposes the keys as the list of accepted model names.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRAVIREL.Amplifier {
    class AmpModelList {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison. Only LONG_RF_MAN, SHORT,
        /// FOUR_LINE and TWO_LINE appear as values, so this table never selects LONG_RF_CW or
        /// either LONG_OP_* member. Adding a key that is already present makes the initializer's
        /// Add throw, and that surfaces as a TypeInitializationException the first time the class
        /// is used.
        /// </summary>
        private static Dictionary<string, Amplifier.CommandSetType> ModelDict = new Dictionary<string, Amplifier.CommandSetType>
        {
          {"LCD Touch Panel", Amplifier.CommandSetType.LONG_RF_MAN},
          {"S Series Dual Band", Amplifier.CommandSetType.SHORT},
          {"4 Line Display", Amplifier.CommandSetType.FOUR_LINE},
          {"2 Line Display", Amplifier.CommandSetType.TWO_LINE},
          {"10000A225A-A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"100A400A", Amplifier.CommandSetType.SHORT},
          {"1200A225", Amplifier.CommandSetType.LONG_RF_MAN},
          {"12500A225A-L", Amplifier.CommandSetType.LONG_RF_MAN},
          {"125A250", Amplifier.CommandSetType.SHORT},
          {"150A100C", Amplifier.CommandSetType.TWO_LINE},
          {"150A100D", Amplifier.CommandSetType.SHORT},
          {"16000A225", Amplifier.CommandSetType.LONG_RF_MAN},
          {"175A400", Amplifier.CommandSetType.LONG_RF_MAN},
          {"20000A225A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"2500A225A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"250A400", Amplifier.CommandSetType.LONG_RF_MAN},
          {"350A400", Amplifier.CommandSetType.LONG_RF_MAN},
          {"350AH1", Amplifier.CommandSetType.LONG_RF_MAN},
          {"350AH1A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"5000A225A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"500A250C", Amplifier.CommandSetType.LONG_RF_MAN},
          {"600A225A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"800A3B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"1000S1G4", Amplifier.CommandSetType.LONG_RF_MAN},
          {"100S1G2z5A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"100S1G6AB", Amplifier.CommandSetType.LONG_RF_MAN},
          {"125S1G4", Amplifier.CommandSetType.LONG_RF_MAN},
          {"125S1G6", Amplifier.CommandSetType.LONG_RF_MAN},
          {"15S1G6", Amplifier.CommandSetType.SHORT},
          {"175S1G4A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"175S1G6", Amplifier.CommandSetType.LONG_RF_MAN},
          {"2000S1G2z5", Amplifier.CommandSetType.LONG_RF_MAN},
          {"20S1G4", Amplifier.CommandSetType.SHORT},
          {"20S6G18", Amplifier.CommandSetType.SHORT},
          {"20S6G18A", Amplifier.CommandSetType.SHORT},
          {"250S1G2z5A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"250S1G4A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"250S1G6", Amplifier.CommandSetType.LONG_RF_MAN},
          {"3000S1G2z5", Amplifier.CommandSetType.LONG_RF_MAN},
          {"300S1G6AB", Amplifier.CommandSetType.LONG_RF_MAN},
          {"30S1G6", Amplifier.CommandSetType.SHORT},
          {"30S1G6AB", Amplifier.CommandSetType.SHORT},
          {"350S1G4A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"350S1G6", Amplifier.CommandSetType.LONG_RF_MAN},
          {"40S1G4", Amplifier.CommandSetType.SHORT},
          {"40S6G18B", Amplifier.CommandSetType.SHORT},
          {"500S1G2z5", Amplifier.CommandSetType.LONG_RF_MAN},
          {"500S1G6", Amplifier.CommandSetType.LONG_RF_MAN},
          {"50S1G6AB", Amplifier.CommandSetType.SHORT},
          {"525S1G4A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"60S1G4A", Amplifier.CommandSetType.SHORT},
          {"60S1G6", Amplifier.CommandSetType.SHORT},
          {"700S1G4A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"80S1G4", Amplifier.CommandSetType.SHORT},
          {"15/20S1G18B", Amplifier.CommandSetType.SHORT},
          {"30/20S1G18A", Amplifier.CommandSetType.SHORT},
          {"30/20S1G18B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"30/40S1G18B", Amplifier.CommandSetType.SHORT},
          {"60/20S1G18A", Amplifier.CommandSetType.SHORT},
          {"60/40S1G18A", Amplifier.CommandSetType.SHORT},
          {"100U1000", Amplifier.CommandSetType.LONG_RF_MAN},
          {"10U1000", Amplifier.CommandSetType.SHORT},
          {"25U1000", Amplifier.CommandSetType.SHORT},
          {"250U1000", Amplifier.CommandSetType.LONG_RF_MAN},
          {"50U1000", Amplifier.CommandSetType.SHORT},
          {"10000W1000A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"1000W1000F", Amplifier.CommandSetType.LONG_RF_MAN},
          {"1500W1000A", Amplifier.CommandSetType.LONG_RF_MAN},
          {"150W1000B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"2000W1000D", Amplifier.CommandSetType.LONG_RF_MAN},
          {"250W1000C", Amplifier.CommandSetType.LONG_RF_MAN},
          {"3000W1000B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"4000W1000B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"500W1000B", Amplifier.CommandSetType.LONG_RF_MAN},
          {"500W1000C", Amplifier.CommandSetType.LONG_RF_MAN},
          {"6000W1000", Amplifier.CommandSetType.LONG_RF_MAN},
          {"750W1000A", Amplifier.CommandSetType.LONG_RF_MAN},
        };

        /// <summary>
        /// Holds no state of its own. The table is built once by the static initializer, before the
        /// first instance is created or any static member is used.
        /// </summary>
        public AmpModelList()  
      {
        }

        /// <summary>
        /// The match must be exact. A null model throws ArgumentNullException from the dictionary
        /// instead of falling back to the default.
        /// </summary>
        internal Amplifier.CommandSetType GetCommandSet(string model) {
            Amplifier.CommandSetType commandSet;
            if (ModelDict.TryGetValue(model, out commandSet))
                return commandSet;
            // Unknown names get the long word-based syntax. For example, "150a100c" misses the
            // "150A100C" key because of case, so it is driven with LONG_RF_MAN commands instead of
            // TWO_LINE ones.
            return Amplifier.CommandSetType.LONG_RF_MAN; // Default
        }

        internal string[] GetAllModels() {
            // ToArray copies the keys, so callers may change the array without touching the table.
            // The order is dictionary enumeration order, which is not promised to match the
            // listing above.
            return ModelDict.Keys.ToArray();
        }
    }
}
