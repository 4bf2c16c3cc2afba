using System.Linq;

namespace RobHttpLib.DRAVEVIO.Robotics.Client.State.Xhtml
{
    /// <summary>
    /// This is the base class Any parsed Xhtml is contained in
    /// Contains a common status to all Xhtml pages returned from
    /// the Robot Web Server and the current State
    /// </summary>
    public class AppState
    {

        /// <summary>
        /// Null when the page had no status div or the div held no spans.
        /// </summary>
        public AppStateStatus Status { get; set; }
        /// <summary>
        /// Null when the page had no state div.
        /// </summary>
        public State State { get; set; }
        public string Title { get; set; }
        public string BaseUrl { get; set; }
    }

    public class AppStateStatus
    {
        public string Message { get; set; }
        public int Code { get; set; }
    }
}
