namespace SignalStudio
{
    /// <summary>
    /// A root that holds several applications: the first part of a command's Path names one.
    /// </summary>
    public class ApplicationManager
    {
        public ModelCollection<ApplicationModel> Applications { get; set; } = new ModelCollection<ApplicationModel>();
    }

    public class ApplicationModel : ModelBase
    {
        public StringSetting NameSetting = new StringSetting("Name").Init("");

        public string Name
        {
            get
            {
                return NameSetting.Value;
            }
            set
            {
                NameSetting.Value = value;
            }
        }
    }
}
