/*
 * Sets the Auracast introductory flag and raises OnAuracastIntroductoryChanged with the new bool
 * value.
 */
namespace Gandalf.Auracast
{
	using System;

	public interface IAuracastIntroductoryManager
	{
		void SetAuracastIntroductory(bool auracastIntroductory);
		event EventHandler<bool> OnAuracastIntroductoryChanged;
	}
}
