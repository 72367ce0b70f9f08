namespace CyteNix.Services;

public partial class MonitorService
{
}
