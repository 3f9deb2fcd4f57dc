/*
 * Declares looking up smart adjustments by index and environment, applying or undoing one on a
 * hearing instrument, and handling disconnection, with property change notification.
 */
using System.ComponentModel;
using Model;

namespace Gandalf.Home.SmartAdjust
{
	public interface ISmartAdjustmentManager : INotifyPropertyChanged
	{
		SmartAdjustments GetAdjustmentFromEnvironment(int index, int environment = -1);
		void ApplyUndoAdjustmentToInstrument(IHearingInstrument instrument, SmartAdjustments smartAdjustments, SmartAdjustmentDefinition adj);
		void ApplyAdjustmentToInstrument(IHearingInstrument instrument, SmartAdjustments smartAdjustments, SmartAdjustmentDefinition adj);
		void Disconnected();
	}
}
