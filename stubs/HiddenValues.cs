// Stand-in for the module's hidden-value lookups. The code hides these strings and numbers from a
// reader, and their data is not in this repository: nothing here decodes them. A string reads as a
// placeholder that names its id (without braces, since some are used as format strings), a number
// reads as 0.
namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    public static class PaneFactoryFileToken
    {
        public static string IncreaseReference(int id)
        {
            return "text#" + id;
        }
    }

    public static class LineHelperFileToken
    {
        public static int IncreaseReference(int id)
        {
            return 0;
        }
    }
}
