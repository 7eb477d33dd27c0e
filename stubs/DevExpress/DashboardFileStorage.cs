// Stand-in for DevExpress's dashboard component (not served here): a folder of dashboard files, the id a file's name.
using System.Xml.Linq;

namespace DevExpress.DashboardWeb;

public class DashboardFileStorage(string path)
{
    private readonly string _path = Path.Combine(AppContext.BaseDirectory, path);

    public IEnumerable<string> GetDashboardIds() =>
        Directory.GetFiles(_path, "*.xml").Select(f => Path.GetFileNameWithoutExtension(f));

    public XDocument LoadDashboard(string id) => XDocument.Load(Path.Combine(_path, id + ".xml"));
}
