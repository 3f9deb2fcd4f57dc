using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels.Nudging
{
	/// <summary>
	/// This class manages the arguments variables passed to the NudgingDialogViewModel's Init() method.
	/// 
	/// Register this class as a singleton in your Setup.cs (e.g. Mvx.RegisterSingleton (() => new NudgingDialogViewModelStateManager ())).
	/// 
	/// Note this is necessary as the MvvmCross StringParameter/String constructor parameter only supports limited string and numeric type values.
	/// See https://github.com/MvvmCross/MvvmCross/blob/9d10e03fb7b354d7d75ff97a4b9d1ea3b57384c8/Cirrious/Cirrious.CrossCore/Converters/DefaultValueConverters.cs#L455
	/// </summary>
	public class NudgingDialogViewModelStateManager : NavigationStateManager<Guid, NudgingDialogViewModelInitArguments>
	{

	}

}
