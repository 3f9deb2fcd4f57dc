/*
 * Declares a badge counter keyed by string, with per-key and overall totals, saving, and a change
 * event.
 */
using System;

namespace Gandalf.Classes
{
	public interface IBadgeManager
	{
        event EventHandler TotalChanged;
        void SetCount(int count, string key);

        void Save();

        void SyncMyBrandNameTotal();
        int GetTotal();
	    int GetTotal(string key);
        int GetMyBrandNameTotal();
	}
}
