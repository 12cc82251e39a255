/*
 * Command subtype with no members of its own, so only its type distinguishes it.
 */
namespace Events
{
	public class LockCommand : Command
	{
    }
}
