// Stand-in for DevExpress's dashboard component (not served here): where dashboards are stored and how data sources load.
namespace DevExpress.DashboardWeb;

public class DashboardConfigurator
{
    public DashboardFileStorage? Storage { get; private set; }

    public bool AllowExecutingCustomSql { get; set; }

    public event EventHandler<DataLoadingEventArgs>? DataLoading;

    public event EventHandler? ConfigureDataConnection;

    public void SetDashboardStorage(DashboardFileStorage storage) => Storage = storage;

    public object? LoadData(string dataSourceName)
    {
        var args = new DataLoadingEventArgs(dataSourceName);
        DataLoading?.Invoke(this, args);
        return args.Data;
    }
}
