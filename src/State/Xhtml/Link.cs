/*
 * Plain holder for an anchor's rel, its resolved href, and its class.
 */
namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    public class Link
    {
        public string Relation{ get; set; }
        public string Href { get; set; }
        public string ClassName { get; set; }
    }
}
