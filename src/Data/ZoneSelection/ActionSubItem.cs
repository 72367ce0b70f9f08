namespace CyteNix.Data.ZoneSelection
{
    /// <summary>
    /// Can be used, for instance, to have specific buttons for each batch class (maybe timestamping info is required per batchclass etc)
    /// </summary>
    public class ActionSubItem
    {
        public ActionSubItem(string key, string name)
        {
            this.Key = key;
            this.Name = name;
        }

        public string Key { get; set; }

        public string Name { get; set; }
    }
}
