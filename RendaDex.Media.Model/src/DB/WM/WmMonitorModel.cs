namespace RendaDex.Media.Model.DB.WM
{
    /// <summary>
    /// A ward's monitor as the area screen names it: the monitor entry of WmAvcMonitorModel.
    /// </summary>
    public class WmMonitorModel : WmAvcMonitorModel
    {
    }
}
