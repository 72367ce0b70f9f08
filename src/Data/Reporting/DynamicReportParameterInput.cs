/*
 * Holds the value a user enters for one dynamic report parameter and turns it into the object
 * handed to the report. The constructor seeds a value from the definition's default, or from the
 * current year or month for integer parameters named PeriodYear or PeriodMonth. IsMissingRequired
 * checks the property that Type selects, and ToReportValue reads that same property. For
 * multi-value parameters, both use TextValue instead, and ToReportValue splits it into a typed
 * array.
 */
using System.Globalization;

namespace CyteNix.Data.Reporting
{
    public sealed class DynamicReportParameterInput
    {
        public DynamicReportParameterInput(DynamicReportParameterDefinition definition)
        {
            Definition = definition;
            InitializeValue(definition);
        }

        public DynamicReportParameterDefinition Definition { get; }

        public string Name => Definition.Name;

        public string Label => Definition.Label;

        public DynamicReportParameterType Type => Definition.Type;

        public bool MultiValue => Definition.MultiValue;

        /// <summary>
        /// Holds free text for String parameters, and holds the comma-separated list for every
        /// multi-value parameter whatever its Type.
        /// </summary>
        public string? TextValue { get; set; }

        public int? IntegerValue { get; set; }

        public double? FloatValue { get; set; }

        public DateTime? DateTimeValue { get; set; }

        /// <summary>
        /// Not nullable, so a Boolean parameter always has a value and is never reported missing.
        /// </summary>
        public bool BooleanValue { get; set; }

        public bool IsMissingRequired()
        {
            if (!Definition.Required)
            {
                return false;
            }

            // Multi-value parameters are judged only by TextValue, since that is where their list
            // is kept.
            if (MultiValue)
            {
                return string.IsNullOrWhiteSpace(TextValue);
            }

            return Type switch
            {
                DynamicReportParameterType.String => string.IsNullOrWhiteSpace(TextValue),
                DynamicReportParameterType.Integer => !IntegerValue.HasValue,
                DynamicReportParameterType.Float => !FloatValue.HasValue,
                DynamicReportParameterType.DateTime => !DateTimeValue.HasValue,
                _ => false
            };
        }

        public object? ToReportValue()
        {
            if (MultiValue)
            {
                return ToMultiValue();
            }

            // For String and any type not listed, an empty or null TextValue becomes null only
            // when the definition allows null; otherwise the text is passed as is.
            return Type switch
            {
                DynamicReportParameterType.Integer => IntegerValue,
                DynamicReportParameterType.Float => FloatValue,
                DynamicReportParameterType.DateTime => DateTimeValue,
                DynamicReportParameterType.Boolean => BooleanValue,
                _ => string.IsNullOrEmpty(TextValue) && Definition.AllowNull ? null : TextValue
            };
        }

        private void InitializeValue(DynamicReportParameterDefinition definition)
        {
            // A defined default takes precedence over the PeriodYear and PeriodMonth fallbacks
            // below.
            if (definition.DefaultValue != null)
            {
                SetValue(definition.DefaultValue);
                return;
            }

            // Name matching ignores case, so periodyear also gets the current year, read from the
            // local clock.
            if (definition.Type == DynamicReportParameterType.Integer &&
                definition.Name.Equals("PeriodYear", StringComparison.OrdinalIgnoreCase))
            {
                IntegerValue = DateTime.Now.Year;
                return;
            }

            if (definition.Type == DynamicReportParameterType.Integer &&
                definition.Name.Equals("PeriodMonth", StringComparison.OrdinalIgnoreCase))
            {
                IntegerValue = DateTime.Now.Month;
            }
        }

        private void SetValue(object value)
        {
            // Every default is first turned into invariant text, then parsed for the target type,
            // and a failed parse leaves the property at null or false. For example, a default of
            // 12 on an Integer parameter sets IntegerValue to 12, while "abc" leaves it null.
            string? textValue = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (Type)
            {
                case DynamicReportParameterType.Integer:
                    if (int.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
                    {
                        IntegerValue = intValue;
                    }
                    break;
                case DynamicReportParameterType.Float:
                    if (double.TryParse(textValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double floatValue))
                    {
                        FloatValue = floatValue;
                    }
                    break;
                case DynamicReportParameterType.DateTime:
                    // A DateTime default is kept as is; any other value is parsed with the current
                    // culture, unlike the numeric cases.
                    if (value is DateTime dateTimeValue)
                    {
                        DateTimeValue = dateTimeValue;
                    }
                    else if (DateTime.TryParse(textValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsedDateTime))
                    {
                        DateTimeValue = parsedDateTime;
                    }
                    break;
                case DynamicReportParameterType.Boolean:
                    if (bool.TryParse(textValue, out bool boolValue))
                    {
                        BooleanValue = boolValue;
                    }
                    break;
                default:
                    TextValue = textValue;
                    break;
            }
        }

        private object ToMultiValue()
        {
            // An empty or blank list yields an empty string array, whatever the parameter's Type.
            if (string.IsNullOrWhiteSpace(TextValue))
            {
                return Array.Empty<string>();
            }

            // Entries are trimmed and empty ones dropped, so " 1, 2,,3" on an Integer parameter
            // yields the int array 1, 2, 3; an entry that does not parse throws a FormatException.
            string[] values = TextValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            return Type switch
            {
                DynamicReportParameterType.Integer => values.Select(value => int.Parse(value, CultureInfo.InvariantCulture)).ToArray(),
                DynamicReportParameterType.Float => values.Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray(),
                DynamicReportParameterType.Boolean => values.Select(bool.Parse).ToArray(),
                DynamicReportParameterType.DateTime => values.Select(value => DateTime.Parse(value, CultureInfo.CurrentCulture)).ToArray(),
                _ => values
            };
        }
    }
}
