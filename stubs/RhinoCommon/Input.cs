// Stand-in for Rhino/RhinoCommon: the command-line prompt with options, holding only what the
// plug-ins call. It prints the prompt and reads the answer from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Input
{
    /// <summary>
    /// Only three results exist here. RhinoCommon's GetResult has more, among them String, which
    /// its GetString.Get returns for typed text.
    /// </summary>
    public enum GetResult { Nothing, Option, Cancel }
}

namespace Rhino.Input.Custom
{
    using Rhino.Input;

    public class OptionDouble
    {
        internal readonly double? LowerLimit;

        public OptionDouble(double initialValue, bool setLowerLimit, double lowerLimit)
        {
            CurrentValue = initialValue;
            if (setLowerLimit) LowerLimit = lowerLimit;
        }

        public double CurrentValue { get; set; }
    }

    public class OptionInteger
    {
        internal readonly int? LowerLimit;

        public OptionInteger(int initialValue, bool setLowerLimit, int lowerLimit)
        {
            CurrentValue = initialValue;
            if (setLowerLimit) LowerLimit = lowerLimit;
        }

        public int CurrentValue { get; set; }
    }

    public class OptionToggle
    {
        internal readonly string[] Words;

        public OptionToggle(bool initialValue, string offValue, string onValue)
        {
            CurrentValue = initialValue;
            Words = new[] { offValue, onValue };
        }

        public bool CurrentValue { get; set; }
    }

    public class CommandLineOption
    {
        internal CommandLineOption(string englishName, Func<string> valueText, Func<string, string> setValue)
        {
            EnglishName = englishName;
            ValueText = valueText;
            SetValue = setValue;
        }

        internal readonly string EnglishName;
        internal readonly Func<string> ValueText;

        /// <summary>Takes a typed value: null when taken, else the message that refuses it.</summary>
        internal readonly Func<string, string> SetValue;

        public int CurrentListOptionIndex { get; internal set; }
    }

    public class GetString
    {
        readonly List<CommandLineOption> options = new List<CommandLineOption>();
        string prompt = "";
        bool acceptNothing;
        int optionIndex;

        public void AcceptNothing(bool enable) => acceptNothing = enable;
        public void SetCommandPrompt(string prompt) => this.prompt = prompt;

        public int AddOptionDouble(string englishName, ref OptionDouble numberValue)
        {
            var option = numberValue;
            return AddOptionNumber(englishName, () => option.CurrentValue, value => option.CurrentValue = value, option.LowerLimit, false);
        }

        public int AddOptionInteger(string englishName, ref OptionInteger intValue)
        {
            var option = intValue;
            return AddOptionNumber(englishName, () => option.CurrentValue, value => option.CurrentValue = (int)value, option.LowerLimit, true);
        }

        int AddOptionNumber(string englishName, Func<double> currentValue, Action<double> setValue, double? lowerLimit, bool whole)
        {
            return AddOption(englishName, () => currentValue().ToString(CultureInfo.InvariantCulture), text =>
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                    || (whole && (value % 1 != 0 || Math.Abs(value) > int.MaxValue))) return whole ? "A whole number is needed" : "A number is needed";
                if (value < lowerLimit) return $"{englishName} must be at least {lowerLimit.Value.ToString(CultureInfo.InvariantCulture)}";
                setValue(value);
                return null;
            });
        }

        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue)
        {
            var option = toggleValue;
            return AddOption(englishName, () => option.Words[option.CurrentValue ? 1 : 0], text =>
            {
                int word = Array.FindIndex(option.Words, w => w.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (word < 0) return $"{englishName} is {option.Words[0]} or {option.Words[1]}";
                option.CurrentValue = word == 1;
                return null;
            });
        }

        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex)
        {
            var values = listValues.ToArray();
            CommandLineOption option = null;
            int index = AddOption(englishOptionName, () => option.CurrentListOptionIndex < 0 ? "" : values[option.CurrentListOptionIndex], text =>
            {
                int entry = Array.FindIndex(values, v => v.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (entry < 0) return $"{englishOptionName} is one of {string.Join(", ", values)}";
                option.CurrentListOptionIndex = entry;
                return null;
            });
            option = options[index - 1];
            option.CurrentListOptionIndex = listCurrentIndex;
            return index;
        }

        int AddOption(string englishName, Func<string> valueText, Func<string, string> setValue)
        {
            options.Add(new CommandLineOption(englishName, valueText, setValue));
            return options.Count;
        }

        /// <summary>Prints the prompt with each option and its value, then reads a line: an empty
        /// line, or the end of the input, is Nothing; "Escape" is Cancel; "Name=Value" picks an
        /// option. What is refused is told, and the prompt is asked again.</summary>
        public GetResult Get()
        {
            while (true)
            {
                Console.WriteLine($"{prompt} ( {string.Join("  ", options.Select(o => o.EnglishName + "=" + o.ValueText()))} )");
                string line = Console.ReadLine()?.Trim();
                if (line == null || (line == "" && acceptNothing)) return GetResult.Nothing;
                // The typed word Escape cancels here. In Rhino only the Esc key cancels, and the
                // word would come back as a typed string.
                if (line.Equals("Escape", StringComparison.OrdinalIgnoreCase)) return GetResult.Cancel;
                string[] parts = line.Split('=', 2);
                int index = options.FindIndex(o => o.EnglishName.Equals(parts[0].Trim(), StringComparison.OrdinalIgnoreCase));
                // Text that names no option, or has no value after =, is refused and the prompt is
                // asked again. Rhino's GetString instead returns GetResult.String for such text,
                // and StringResult gives it to the command.
                string refusal = index < 0 || parts.Length < 2 ? "Unknown option: " + line : options[index].SetValue(parts[1].Trim());
                if (refusal != null)
                {
                    Console.WriteLine(refusal);
                    continue;
                }
                optionIndex = index + 1;
                return GetResult.Option;
            }
        }

        /// <summary>The index, from 1, of the option picked last.</summary>
        public int OptionIndex() => optionIndex;

        public CommandLineOption Option() => options[optionIndex - 1];
    }
}
