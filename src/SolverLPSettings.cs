/*
 * Reads the solver's penalty weights, input error and warning bounds and limit modes from the
 * "lpSettings" section of the application configuration into read-only fields, all in the
 * constructor, so an instance never changes once it exists. If the section is absent, GetSection
 * returns null and reading its Settings throws. A missing key makes the indexer return null, and
 * reading its Value throws. Because of this, every key read below must be present in the config
 * file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Configuration;
using System.Reflection;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A dictionary from string to string that adds no members of its own.
    /// </summary>
    public class SolverXslpSettings : Dictionary<string, string>
    {
    }

    public class SolverLPSettings
    {
        public readonly bool UsePenaltySquared;
        public readonly bool UseRegressionLimitPenalty;
        public readonly double PenaltyRegressionValue;
        public readonly double PenaltyOperationValue;
        public readonly double PenaltyRecycleValue;
        public readonly double PenaltySplitValue;
        public readonly double PenaltyDefibrillationValue;
        public readonly double LoadBalanceControlPenalty;
        public readonly double LoadBalanceFlowPenalty;
        public readonly double LoadBalanceSteamHydrocarbonPenalty;
        public readonly double PenaltyConstraintValue;
        public readonly double ValueBonus;
        public readonly string[] DefibrillationSettings;
        public readonly double InputLowError;
        public readonly double InputLowWarning;
        public readonly double InputHighError;
        public readonly double InputHighWarning;
        public readonly double FeedNormalisationThreshold;
        public readonly bool IsTubeFlowLimitHard;
        public readonly bool IsSteamHydrocarbonLimitHard;
        public readonly bool IsControlLimitHard;
        public readonly bool IsTmtLimitHard;
        public readonly bool IsDutyLimitHard;

        public SolverLPSettings()
        {
            // OpenExeConfiguration takes an executable path and opens the config file that belongs
            // to that path.
            string applicationPath = BelneLia.Common.Library.Support.Location(Assembly.GetExecutingAssembly());
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(applicationPath);
            AppSettingsSection section = (AppSettingsSection)config.GetSection("lpSettings");
            KeyValueConfigurationCollection settings = section.Settings;

            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" after trimming, and it
            // is case-sensitive. "True" throws a FormatException.
            UsePenaltySquared = XmlConvert.ToBoolean(settings["usePenaltySquared"].Value);
            UseRegressionLimitPenalty = XmlConvert.ToBoolean(settings["useRegressionLimitPenalty"].Value);
            PenaltyRegressionValue = XmlConvert.ToDouble(settings["penaltyRegressionValue"].Value);
            PenaltyOperationValue = XmlConvert.ToDouble(settings["penaltyOperationValue"].Value);
            PenaltyRecycleValue = XmlConvert.ToDouble(settings["penaltyRecycleValue"].Value);
            PenaltySplitValue = XmlConvert.ToDouble(settings["penaltySplitValue"].Value);
            PenaltyDefibrillationValue = XmlConvert.ToDouble(settings["penaltyDefibrillationValue"].Value);
            LoadBalanceControlPenalty = XmlConvert.ToDouble(settings["loadBalanceControlPenalty"].Value);
            LoadBalanceFlowPenalty = XmlConvert.ToDouble(settings["loadBalanceFlowPenalty"].Value);
            LoadBalanceSteamHydrocarbonPenalty = XmlConvert.ToDouble(settings["loadBalanceSteamHydrocarbonPenalty"].Value);
            PenaltyConstraintValue = XmlConvert.ToDouble(settings["penaltyConstraintValue"].Value);
            ValueBonus = XmlConvert.ToDouble(settings["valueBonus"].Value);
            // Entries are not trimmed or filtered. "a, b" yields "a" and " b", and a trailing
            // comma adds an empty entry.
            DefibrillationSettings = settings["defibrillate"].Value.Split(',');
            InputLowError = XmlConvert.ToDouble(settings["inputLowError"].Value);
            InputLowWarning = XmlConvert.ToDouble(settings["inputLowWarning"].Value);
            InputHighError = XmlConvert.ToDouble(settings["inputHighError"].Value);
            InputHighWarning = XmlConvert.ToDouble(settings["inputHighWarning"].Value);
            FeedNormalisationThreshold = XmlConvert.ToDouble(settings["feedNormalisationThreshold"].Value);
            // The limit counts as hard only when the text equals "hard" ignoring case, so "Hard"
            // and "HARD" give true. Any other value, including a misspelling, quietly means the
            // limit is not hard.
            IsTubeFlowLimitHard = string.Compare(settings["tubeFlowLimit"].Value, "hard", StringComparison.OrdinalIgnoreCase) == 0;
            IsSteamHydrocarbonLimitHard = string.Compare(settings["steamHydrocarbonLimit"].Value, "hard", StringComparison.OrdinalIgnoreCase) == 0;
            IsControlLimitHard = string.Compare(settings["controlLimit"].Value, "hard", StringComparison.OrdinalIgnoreCase) == 0;
            IsTmtLimitHard = string.Compare(settings["tmtLimit"].Value, "hard", StringComparison.OrdinalIgnoreCase) == 0;
            IsDutyLimitHard = string.Compare(settings["dutyLimit"].Value, "hard", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
