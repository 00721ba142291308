namespace RendaDex.Media.Model.DB
{
    /// <summary>
    /// The database structure version, the latest row of the table dbupgrade.
    /// </summary>
    public class DbUpgradeModel
    {
        public string VersionName { get; set; }
    }
}
