// Stand-in for DevExpress's dashboard component (not served here): the data that a handler gives an object data source.
namespace DevExpress.DashboardWeb;

public class DataLoadingEventArgs(string dataSourceName) : EventArgs
{
    public string DataSourceName { get; } = dataSourceName;

    public object? Data { get; set; }
}
