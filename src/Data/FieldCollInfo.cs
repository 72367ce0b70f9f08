namespace CyteNix.Data
{
    /// <summary>
    /// One row of the fields collection dialog: a field's name, its value and its alternatives' values.
    /// </summary>
    public class FieldCollInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string DisplayValue { get; set; }
        public string DescriptionValue { get; set; }
    }
}
