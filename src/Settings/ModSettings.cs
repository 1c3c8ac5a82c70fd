/*
 * Declares the mod's configuration entries as static descriptors and binds them to a BepInEx
 * config file. Each descriptor stores a section, key, description and default value. No config
 * value exists until RegisterFor is called with a Plugin, which binds the entry to plugin.Config.
 * ConstrainedEntry also passes its constraint's AcceptableValueBase, so the config file can reject
 * or clamp values outside a numeric range or enum value set. Constraint objects keep their bounds
 * next to the BepInEx validator, so code can also read or clamp values directly.
 */
using System;
using System.Linq;
using BepInEx.Configuration;

namespace ShrineBag.Settings;

internal static class ModSettings
{
    /// <summary>
    /// Joins lines with "\n", so an empty argument makes a blank line; Paragraph("a", "", "b")
    /// gives "a\n\nb".
    /// </summary>
    private static string Paragraph(params string[] lines)
    => string.Join("\n", lines);

    public static readonly Entry<bool> Enabled
    = new("General",
      "Enabled",
      "Enables the mod.",
      true);

    /// <summary>
    /// The range 1–20 allows at least one reward per bag. FailureCount below allows 0, which gives
    /// a bag with no failures.
    /// </summary>
    public static readonly ConstrainedEntry<int, RangeEntryConstraint<int>> RewardCount 
    = new("General",
      "Total Rewards per Bag",
      Paragraph("Number of prayers that give a reward, per bag.",
       "=== You offer to the shrine and are rewarded! ==="), 
      2,
      new(1, 20));

    public static readonly ConstrainedEntry<int, RangeEntryConstraint<int>> FailureCount 
    = new("General",
     "Max. Failures per Bag",
     Paragraph("Number of prayers that give nothing, per bag.",
      "=== You offer to the shrine, but gain nothing. ==="),
     4,
     new(0, 20));

    public enum BagGenModeKey
    {
        Exact,
        Random,
        Infinite
    }
    /// <summary>
    /// The allowed values come from every member of BagGenModeKey, so adding an enum member also
    /// makes it a valid setting.
    /// </summary>
    public static readonly ConstrainedEntry<BagGenModeKey, ListEntryConstraint<BagGenModeKey>> BagGenMode
    = new("General",
     "Bag Gen. Mode",
     Paragraph("Determines how many bags of outcomes each shrine holds. "
     + "Works together with 'Bag Gen. Count'.",
      "When a bag is depleted, the shrine uses the next bag "
         + "if one is available.",
     "",
     "Let N be the configured 'Bag Count':",
     "* Exact: each shrine holds exactly N bags.",
     "* Random: each shrine randomly holds 1 to N bags.",
     "* Infinite: every shrine holds infinite bags!"
      ),
     BagGenModeKey.Exact,
     new(typeof(BagGenModeKey)));

    /// <summary>
    /// The default of 1 with Exact mode gives each shrine a single bag. The upper bound of 5 is the
    /// largest N that Exact or Random can use.
    /// </summary>
    public static readonly ConstrainedEntry<int, RangeEntryConstraint<int>> BagGenCount 
    = new("General",
      "Bag Gen. Count",
      Paragraph("Sets the number of bags used by 'Bag Gen. Mode'.",
       "When a bag is depleted, the shrine uses the next bag if one is available.",
       "",
       "* Exact: each shrine holds exactly this many bags.",
       "* Random: each shrine randomly holds up to this many bags.",
       "* Infinite: this value has no effect."),
      1,
      new(1, 5));

    
    public static readonly Entry<bool> OnlyTrimLastBag
    = new("General",
      "Only Trim Last Bag",
      Paragraph("Bags can be 'trimmed' so that their last outcome is always a reward.",
      "",
      "* When enabled, only the final bag is trimmed. "
       + "This can result in wider gaps between rewards.",
       "* When disabled, every bag is trimmed. "
       + "This makes in-between bags that would otherwise end with one or more failures smaller."),
      true);

    /// <summary>
    /// Defaults of 1.0 leave both balancing multipliers neutral. The range runs from 0.1x to 8x.
    /// </summary>
    public static readonly ConstrainedEntry<float, RangeEntryConstraint<float>> CreditsFactor 
    = new("Balancing",
      "Credit Cost Multiplier",
      Paragraph("You can scale the spawn cost of each shrine by a factor in relation to vanilla.",
       "This may help with balance but it's usually better left untouched."), 
      1.0f,
      new(0.1f, 8f));

    public static readonly ConstrainedEntry<float, RangeEntryConstraint<float>> WeightFactor 
    = new("Balancing",
      "Weight Multiplier",
      Paragraph("You can scale the weight (likelihood of being chosen over another interactable) "
      + "of the shrines by a factor in relation to vanilla.",
       "This may help with balance but it's usually better left untouched."), 
      1.0f,
      new(0.1f, 8f));

    public static readonly Entry<bool> CouncilEnabled 
    = new("Testing", "Spawn The Council", 
     "Spawns 'The Council' on stage 1 for testing purposes.", 
     false);

    public static readonly ConstrainedEntry<int, RangeEntryConstraint<int>> CouncilSize 
    = new("Testing",
      "Council Size",
      "Number of members that constitute 'The Council'.",
      5,
      new(3, 12));

   public static readonly Entry<bool> Megumin 
   = new("Megumin",
     "Megumin",
     "Megumin",
     true);
     
    /// <summary>
    /// TValue must be IComparable. bool, int, float and enums all meet this, and those are the
    /// types the fields above use.
    /// </summary>
    internal class Entry<TValue> where TValue : IComparable
    {
         public Entry(string section,
         string name,
         string description,
         TValue defaultValue)
         {
             Section = section;
             Name = name;
             Description = description;
             Default = defaultValue;
         }

        public string Section { get; }
        public string Name { get; }
        public string Description { get; }
        public TValue Default { get; }

        /// <summary>
        /// Binds with no acceptable-value check, so any value of TValue that the config file can
        /// parse is accepted.
        /// </summary>
        public virtual ConfigEntry<TValue> RegisterFor(Plugin plugin)
        => plugin.Config.Bind(Section, Name, Default,
         new ConfigDescription(Description));
    }

    /// <summary>
    /// The two type parameters tie the constraint to the same TValue as the entry, so a float range
    /// cannot be attached to an int entry.
    /// </summary>
    internal class ConstrainedEntry<TValue,TConstraint> : Entry<TValue>
    where TValue : IComparable
    where TConstraint : IEntryConstraint<TValue>
    {
         public ConstrainedEntry(string section,
         string name,
         string description,
         TValue defaultValue,
         TConstraint constraint)
         : base(section, name, description, defaultValue)
        {
            Constraint = constraint;
        }
        public TConstraint Constraint { get; }

        /// <summary>
        /// Passes Constraint.AcceptableValue into the ConfigDescription, so BepInEx checks and
        /// clamps values against the range or enum set.
        /// </summary>
        public override ConfigEntry<TValue> RegisterFor(Plugin plugin)
        => plugin.Config.Bind(Section, Name, Default,
         new ConfigDescription(Description, Constraint.AcceptableValue));
    }

    /// <summary>
    /// Clamp and IsValid let code apply the same rule as the bound config entry without reading it
    /// back from BepInEx.
    /// </summary>
    internal interface IEntryConstraint<TValue> where TValue : IComparable
    {
        public AcceptableValueBase AcceptableValue { get; }
        public TValue Clamp(TValue value);
        public bool IsValid(object value);
    }

    internal sealed record RangeEntryConstraint<TValue> : IEntryConstraint<TValue>
    where TValue : IComparable
    {
        public RangeEntryConstraint(TValue Min, TValue Max)
        {
            this.Min = Min;
            this.Max = Max;
            // Builds the BepInEx range once, from the constructor's arguments, and Clamp and
            // IsValid both delegate to it. For RewardCount (1–20), Clamp(25) returns 20.
            AcceptableValue = new AcceptableValueRange<TValue>(Min,Max);
        }

        public TValue Min { get; init; }
        public TValue Max { get; init; }

        public AcceptableValueBase AcceptableValue { get; }

        /// <summary>
        /// The cast back to TValue is needed because AcceptableValueBase.Clamp works with object.
        /// </summary>
        public TValue Clamp(TValue value)
        => (TValue)(AcceptableValue.Clamp(value));

        public bool IsValid(object value)
        => AcceptableValue.IsValid(value);

        /// <summary>
        /// Allows positional deconstruction, such as var (min, max) = RewardCount.Constraint.
        /// </summary>
        public void Deconstruct(out TValue Min, out TValue Max)
        {
            Min = this.Min;
            Max = this.Max;
        }
    }

    internal sealed record ListEntryConstraint<TValue> : IEntryConstraint<TValue>
    where TValue : struct, Enum
    {
        /// <summary>
        /// ValuesEnum should be TValue's own enum type; BagGenMode passes typeof(BagGenModeKey) for
        /// TValue BagGenModeKey. The `as TValue[]` cast turns the Array from Enum.GetValues into
        /// that enum's array of values.
        /// </summary>
        public ListEntryConstraint(Type ValuesEnum)
        {
            this.ValuesEnum = ValuesEnum;
            AcceptableValue = new AcceptableValueEnum<TValue>(
                 Enum.GetValues(ValuesEnum) as TValue[]);
        }

        public Type ValuesEnum { get; init; }

        public AcceptableValueBase AcceptableValue { get; }

        public TValue Clamp(TValue value)
        => (TValue)(AcceptableValue.Clamp(value));

        public bool IsValid(object value)
        => AcceptableValue.IsValid(value);

        public void Deconstruct(out Type ValuesEnum)
        => ValuesEnum = this.ValuesEnum;
    }
}
