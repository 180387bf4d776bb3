/*
 * One server visit: when it happened, its key and its name.
 */
namespace SyteNor
{
    public class RecentEntry
    {
        public System.DateTime At { get; set; }
        public string Key { get; set; } = "";    // ip:qport
        public string Name { get; set; } = "";
    }
}
