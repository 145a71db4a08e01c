// Stand-in for the Spine runtime: only the Event type that a `using Event = Spine.Event;` alias names.
namespace Spine
{
    public class Event { }
}
