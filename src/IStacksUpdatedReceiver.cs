/*
 * Callback contract for a component that is told, through StacksUpdated, that stacks were updated.
 */
namespace GroundSchool
{
	public interface IStacksUpdatedReceiver
	{
		void StacksUpdated();
	}
}
