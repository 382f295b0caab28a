/*
 * Callback contract; UnlockView and UpdateView call ViewUpdated when they close.
 */
namespace GroundSchool
{
	public interface IViewUpdateReceiver
	{
		void ViewUpdated();
	}
}
