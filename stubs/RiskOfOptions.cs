// Stand-in for Risk of Options, another mod's in-game options menu: it keeps what a mod registers, in order, so the host can show the menu.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    /// <summary>
    /// Everything here goes into one global store, whereas Risk of Options files each description,
    /// icon and option under the calling mod, found from its assembly.
    /// </summary>
    public static class ModSettingsManager
    {
        public static string Description { get; private set; }
        public static Sprite Icon { get; private set; }
        public static List<BaseOption> Options { get; } = new();

        public static void SetModDescription(string description) => Description = description;
        public static void SetModIcon(Sprite iconSprite) => Icon = iconSprite;
        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class BaseOptionConfig
    {
        public bool restartRequired;
    }

    public class CheckBoxConfig : BaseOptionConfig { }

    public class ChoiceConfig : BaseOptionConfig { }

    public class IntSliderConfig : BaseOptionConfig
    {
        public int min, max;
        public string formatString;
    }

    public class SliderConfig : BaseOptionConfig
    {
        public float min, max;
        public string FormatString;
    }

    public class StepSliderConfig : SliderConfig
    {
        public float increment;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        protected BaseOption(ConfigEntryBase entry, BaseOptionConfig config)
        {
            Entry = entry;
            Config = config;
        }

        public ConfigEntryBase Entry { get; }
        public BaseOptionConfig Config { get; }
    }

    public class CheckBoxOption : BaseOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry, CheckBoxConfig config) : base(configEntry, config) { }
    }

    public class IntSliderOption : BaseOption
    {
        public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config) : base(configEntry, config) { }
    }

    public class SliderOption : BaseOption
    {
        public SliderOption(ConfigEntry<float> configEntry, SliderConfig config) : base(configEntry, config) { }
    }

    public class StepSliderOption : BaseOption
    {
        public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) : base(configEntry, config) { }
    }

    public class ChoiceOption : BaseOption
    {
        public ChoiceOption(ConfigEntryBase configEntry, ChoiceConfig config) : base(configEntry, config) { }
    }
}
