using BepInEx.Configuration;

namespace BrivaZo.Config
{
    /// <summary>
    /// One row of the settings menu: a label and the setting or settings that the row edits.
    /// </summary>
    public class Option
    {
        public enum OptionKind { InputAction, Int, Bool, Colour, String }

        private Option(string label, OptionKind kind)
        {
            Label = label;
            Kind = kind;
        }

        public string Label { get; }
        public OptionKind Kind { get; }

        /// <summary>
        /// The control path of an InputAction option, or the text of a String option.
        /// </summary>
        public ConfigEntry<string> Text { get; private init; }
        public ConfigEntry<bool> Flag { get; private init; }

        /// <summary>
        /// One entry for an Int option; red, green and blue for a Colour option. Each is edited
        /// between Min and Max.
        /// </summary>
        public ConfigEntry<int>[] Numbers { get; private init; }
        public int Min { get; private init; }
        public int Max { get; private init; }

        public static Option InputAction(string label, ConfigEntry<string> entry) =>
            new Option(label, OptionKind.InputAction) { Text = entry };

        public static Option Int(string label, ConfigEntry<int> entry, int min, int max) =>
            new Option(label, OptionKind.Int) { Numbers = new[] { entry }, Min = min, Max = max };

        public static Option Bool(string label, ConfigEntry<bool> entry) =>
            new Option(label, OptionKind.Bool) { Flag = entry };

        public static Option Colour(string label, ConfigEntry<int> red, ConfigEntry<int> green, ConfigEntry<int> blue) =>
            new Option(label, OptionKind.Colour) { Numbers = new[] { red, green, blue }, Min = 0, Max = 255 };

        public static Option String(string label, ConfigEntry<string> entry) =>
            new Option(label, OptionKind.String) { Text = entry };
    }
}
