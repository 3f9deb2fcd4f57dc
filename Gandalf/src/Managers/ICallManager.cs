/*
 * Reports whether a call is active and raises PropertyChanged through INotifyPropertyChanged.
 */
namespace Gandalf.Managers
{
	using System.ComponentModel;

	public interface ICallManager : INotifyPropertyChanged
	{
		bool IsInCall { get; }
	}
}
