/*
 * Internal contract for objects that can be closed through a single Close method.
 */
namespace Gandalf.StateMachine
{
	interface ICloseable
	{
		void Close();
	}
}
