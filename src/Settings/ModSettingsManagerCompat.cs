/*
 * Wraps RiskOfOptions settings calls so the mod can add in-game options only when that mod is
 * loaded. Enabled checks once whether RiskOfOptions is installed by looking up its plugin id. The
 * other members use RiskOfOptions types directly, so they should only be called when Enabled is
 * true. Each Add method turns a BepInEx config entry into the matching option and takes slider
 * bounds from the entry's own acceptable-value range. An optional config record supplies the
 * restart flag, format string or step.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ShrineBag.Settings {
    /// <summary>
    /// A soft dependency on RiskOfOptions
    /// </summary>
    internal static class ModSettingsManagerCompat {
        /// <summary>
        /// Null until Enabled is first read, then holds the cached lookup result.
        /// </summary>
        private static bool? enabled = null;

        /// <returns>True if RiskOfOptions.ModSettingsManager is available</returns>
        public static bool Enabled {
            get {
                enabled ??= Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");
                return enabled.Value;
            }
        }

        //Here begins the actual compat portion

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void SetModIcon(Sprite sprite) {
            // Each RiskOfOptions call sits in its own non-inlined method, so the JIT only needs
            // that assembly when such a method actually runs, and the mod still loads without it.
            ModSettingsManager.SetModIcon(sprite);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void SetModDescription(string desc) {
            ModSettingsManager.SetModDescription(desc);
        }

        /// <summary>
        /// Optional settings record; passing no config gives every field its default.
        /// </summary>
        public record AddCheckboxOptionConfig(
            bool RestartRequired = false
        );

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void AddCheckboxOption(ConfigEntry<bool> entry, AddCheckboxOptionConfig config = null) {
            ModSettingsManager.AddOption(new CheckBoxOption(entry, new CheckBoxConfig() {
                restartRequired = config?.RestartRequired ?? false
            }));
        }

        public record AddIntSliderOptionConfig(
            bool RestartRequired = false,
            string FormatString = "{0}"
        );

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void AddSliderOption(ConfigEntry<int> entry, AddIntSliderOptionConfig config = null) {
            // Bounds come from the entry's AcceptableValueRange<int>; if it has none, the slider
            // spans the whole int range.
            GetRangeFromEntry(entry, out int min, out int max);
            ModSettingsManager.AddOption(new IntSliderOption(entry, new IntSliderConfig() {
                min = min,
                max = max,
                restartRequired = config?.RestartRequired ?? false,
                formatString = config?.FormatString ?? "{0}"
            }));
        }

        public record AddFloatSliderOptionConfig(
            bool RestartRequired = false,
            string FormatString = "{0:0.##}",
            float Step = 0f
        );

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void AddSliderOption(ConfigEntry<float> entry, AddFloatSliderOptionConfig config = null) {
            GetRangeFromEntry(entry, out float min, out float max);
            // A positive Step selects a stepped slider, so a Step of 0.5 over a 0 to 5 range moves
            // in increments of 0.5. A null config, or a Step of 0 or less, falls back to a
            // continuous slider.
            if (config != null && config.Step > 0f) {
                ModSettingsManager.AddOption(new StepSliderOption(entry, new StepSliderConfig() {
                    min = min,
                    max = max,
                    restartRequired = config.RestartRequired,
                    FormatString = config.FormatString ?? "{0:0.##}",
                    increment = config.Step
                }));
            } else {
                ModSettingsManager.AddOption(new SliderOption(entry, new SliderConfig() {
                    min = min,
                    max = max,
                    restartRequired = config?.RestartRequired ?? false,
                    FormatString = config?.FormatString ?? "{0:0.##}"
                }));
            }
        }

        public record AddChoiceOptionConfig(
            bool RestartRequired = false
        );

        public static void AddChoiceOption<TEnum>(ConfigEntry<TEnum> entry, AddChoiceOptionConfig config = null) where TEnum : struct, System.Enum {
            ModSettingsManager.AddOption(new ChoiceOption(entry, new ChoiceConfig() {
                restartRequired = config?.RestartRequired ?? false
            }));
        }

        private static void GetRangeFromEntry(ConfigEntry<int> entry, out int min, out int max) {
            // The cast yields null when there is no description, no acceptable values, or a
            // different kind of constraint such as a value list, so the full int range is used
            // instead.
            var range = entry.Description?.AcceptableValues as AcceptableValueRange<int>;
            if (range is not null) {
                min = range.MinValue;
                max = range.MaxValue;
                return;
            }

            min = int.MinValue;
            max = int.MaxValue;
        }
        private static void GetRangeFromEntry(ConfigEntry<float> entry, out float min, out float max) {
            // Float counterpart of the int overload; without a float range the bounds fall back to
            // float.MinValue and float.MaxValue.
            var range = entry.Description?.AcceptableValues as AcceptableValueRange<float>;
            if (range is not null) {
                min = range.MinValue;
                max = range.MaxValue;
                return;
            }

            min = float.MinValue;
            max = float.MaxValue;
        }
    }
}
