/*
 * Holds the string parts used to build solver variable and equation names, and Combine, which
 * joins them with underscores. The const fields are literals. The compound names are static
 * readonly fields that Combine builds during type initialization, in declaration order. A
 * reference to a readonly field declared later would still read null, which Combine skips without
 * error. Callers pass a node prefix and a part, as in Combine(prefix, TotalFlow), to get a name
 * such as prefix_TOTAL_FLOW.
 */
#region Using Directives

using System.Text;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The different classifications of a network variable
    /// </summary>
    internal static class Names
    {
        /// <summary>
        /// The separator placed between the parts of a combined name.
        /// </summary>
        public const string Separator = "_";

        #region Classifications

        public const string Balance = "BALANCE";
        public const string Constraint = "CONSTRAINT";
        public const string Control = "CONTROL";
        public const string Conversion = "CONVERSION";
        public const string Cost = "COST";
        public const string Defibrillate = "DEFIB";
        public const string Duty = "DUTY";
        public const string Efficiency = "EFFICIENCY";
        public const string Error = "ERROR";
        public const string External = "EXTERNAL";
        public const string Fraction = "FR";
        public const string Log = "LN";
        public const string Lump = "LUMP";
        public const string Maximum = "MAX";
        public const string Minimum = "MIN";
        public const string Mix = "MIX";
        public const string MolecularWeight = "MOLWT";
        public const string Objective = "OBJECTIVE";
        public const string ObjectiveExternal = "OBJ";
        /// <summary>
        /// Holds the same text as UnitOp, so names built from either part come out identical.
        /// </summary>
        public const string OperationConditions = "OP";
        public const string OutletPressure = "OUTPRESS";
        public const string Penalty = "PENALTY";
        public const string Performance = "PERFORMANCE";
        public const string Protected = "PROT";
        public const string Ratio = "RATIO";
        public const string Scale = "SCALE";
        public const string Split = "SPLIT";
        public const string SteamHydrocarbon = "STEAM";
        public const string Sum = "SUM";
        public const string Temp = "TEMP";
        public const string TmtLimit = "TMTLIMIT";
        public const string UnitOp = "OP";
        public const string Unprotected = "UNPROT";
        public const string Input = "IN";
        public const string Output = "OUT";

        #endregion

        /// <summary>
        /// Null or empty items are skipped entirely; if every item is, the result is an empty
        /// string.
        /// </summary>
        public static string Combine(params string[] items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in items)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // Whitespace is trimmed before separators are stripped, so " _A" becomes "A".
                    string trimmed = item.Trim();
                    // Removes repeated leading separators, so "__A" becomes "A" and the joined
                    // name never gets a double underscore.
                    while (trimmed.StartsWith(Separator))
                    {
                        trimmed = trimmed.Remove(0, Separator.Length);
                    }
                    while (trimmed.EndsWith(Separator))
                    {
                        trimmed = trimmed.Substring(0, trimmed.Length - Separator.Length);
                    }
                    // The separator is added only between items, never at the start. For example,
                    // Combine("PENALTY", "SPLIT") gives "PENALTY_SPLIT".
                    if (sb.Length > 0)
                    {
                        sb.Append(Separator);
                    }
                    sb.Append(trimmed);
                }
            }
            return sb.ToString();
        }

        #region Compound names

        public static readonly string FeedCost = Combine("FEED", Names.Cost);
        /// <summary>
        /// A plain literal and not a combined name; TotalFlow and TubeFlow build on it.
        /// </summary>
        public static readonly string Flow = "FLOW";
        public static readonly string LoadBalance = Combine("LOAD", Names.Balance);
        public static readonly string MixCost = Combine(Names.Mix, Names.Cost);
        public static readonly string NettValue = Combine("NETT", "VALUE");
        public static readonly string PenaltyConstaint = Combine(Names.Penalty, Names.Constraint);
        public static readonly string PenaltyOperational = Combine(Names.Penalty, "OPERATION");
        public static readonly string PenaltyReaction = Combine(Names.Penalty, "REACTION");
        public static readonly string PenaltyRecycle = Combine(Names.Penalty, "RECYCLE");
        public static readonly string PenaltyRegression = Combine(Names.Penalty, "REGRESSION");
        /// <summary>
        /// TotalFlow is declared later, so its parts are combined here directly, and
        /// the value is "PENALTY_LOAD_BALANCE_TOTAL_FLOW".
        /// </summary>
        public static readonly string PenaltyLoadBalanceFlow = Names.Combine(Names.Penalty, Names.LoadBalance, Names.Combine("TOTAL", Names.Flow));
        /// <summary>
        /// Gives "PENALTY_LOAD_BALANCE_STEAM", because LoadBalance is already "LOAD_BALANCE" and is
        /// inserted as one part.
        /// </summary>
        public static readonly string PenaltyLoadBalanceSteamHydrocarbonRatio = Names.Combine(Names.Penalty, Names.LoadBalance, Names.SteamHydrocarbon);
        public static readonly string PenaltyLoadBalanceControl = Names.Combine(Names.Penalty, Names.LoadBalance, Names.Control);
        public static readonly string PenaltySplit = Names.Combine(Names.Penalty, Names.Split);
        public static readonly string PenaltyDefibrillation = Names.Combine(Names.Penalty, Names.Defibrillate);
        public static readonly string ProductValue = Combine("PRODUCT", "VALUE");
        public static readonly string TotalDuty = Names.Combine("TOTAL", Names.Duty);
        /// <summary>
        /// Gives "TOTAL_FLOW"; the total-flow variables append this to a node prefix.
        /// </summary>
        public static readonly string TotalFlow = Names.Combine("TOTAL", Names.Flow);
        public static readonly string TubeFlow = Names.Combine("TUBE", Names.Flow);

        #endregion
    }
}
