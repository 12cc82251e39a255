/*
 * An Event subclass that carries a single machine name string.
 */
namespace Events
{
    public class MachineNameChanged : Event
    {
        public string MachineName { get; set; }
    }
}
