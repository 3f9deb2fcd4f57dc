/*
 * An editable view model for one favorite program. It wraps a working Model and an OriginalModel
 * from its edit base class, and the setters write straight into Model. Most setters also ask the
 * owning details view model to re-evaluate whether Save can run. The validation methods check name
 * length in text elements, name uniqueness among the manager's favorites, and whether the hearing
 * system is fully connected. The Has…Changed properties compare the working copy with the
 * original.
 */
using System;
using System.Linq;
using Gandalf.ViewModels;
using Gandalf.Classes;
using Gandalf.Favorites;
using Model;
using Common.Logging;

namespace Gandalf
{
	public class FavoriteViewModel : AbstractEditViewModel<Favorite>
	{
		/// <summary>
		/// Can be null. Every use goes through the null-conditional operator.
		/// </summary>
		private readonly FavoritesDetailsViewModel _owner;
		private readonly IHearingModel _hearingModel;
		private readonly IFavoriteManager _favoriteManager;

		private bool _shortcutChanged;

		#region Ctor

		public FavoriteViewModel(FavoritesDetailsViewModel owner, Favorite model, IHearingModel hearingModel, IFavoriteManager favoriteManager) : base(model)
		{
			_owner = owner;
			_hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
			_favoriteManager = favoriteManager ?? throw new ArgumentNullException(nameof(favoriteManager));
		}

		#endregion

		#region Properties

		public bool EditMode
		{
			// A nonzero Id means an existing favorite is being edited.
			get { return Id != 0; }
		}

		public int Id
		{
			get { return Model.Id; }
		}

		public string Name
		{
			get
			{
				return Model.FriendlyName;
			}
			set
			{
				if (value != Model.FriendlyName)
				{
					// It is OK if we write empty-null or write empty-empty to the "Name" (when nothing is typed in the name entry box)
					if (string.IsNullOrEmpty(Model.FriendlyName) && string.IsNullOrWhiteSpace(value))
					{
						RaisePropertyChanged("Name"); // Triggers update of name in UI t rigger Validation.IsValidNameDuringEdit that disables save button
						return;
					}

					Model.FriendlyName = value;
					RaisePropertyChanged("Name");
					// Name, ShortcutChanged, LocationEnabled, Longitude and Latitude refresh Save.
					// MapState and the address fields do not.
					_owner?.SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool ShortcutChanged
		{
			get
			{
				return _shortcutChanged;
			}
			set
			{
				if (value != _shortcutChanged)
				{
					_shortcutChanged = value;
					RaisePropertyChanged("ShortcutChanged");
					_owner?.SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public uint ProgramIndex
		{
			get { return Model.ProgramIndex; }
		}

		public uint ProgramEnvironmentId
		{
			get { return Model.ProgramEnvironmentId; }
		}

		public bool LocationEnabled
		{
			get { return Model.LocationEnabled; }
			set
			{
				if (value != Model.LocationEnabled)
				{
					Model.LocationEnabled = value;
					RaisePropertyChanged("LocationEnabled");
					_owner?.SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public MapState MapState
		{
			get { return Model.MapState; }
			set
			{
				if (value != Model.MapState)
				{
					Model.MapState = value;
					RaisePropertyChanged("MapState");
				}
			}
		}

		public double Longitude
		{
			get { return Model.Longitude; }
			set
			{
				// A change smaller than double.Epsilon counts as no change and does not notify.
				if (Math.Abs(Longitude - value) > double.Epsilon)
				{
					Model.Longitude = value;
					RaisePropertyChanged("Longitude");
					_owner?.SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public double Latitude
		{
			get { return Model.Latitude; }
			set
			{
				if (Math.Abs(Model.Latitude - value) > double.Epsilon)
				{
					Model.Latitude = value;
					RaisePropertyChanged("Latitude");
					_owner?.SaveCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public string Address1
		{
			get { return Model.Address1; }
			set
			{
				if (value != Model.Address1)
				{
					Model.Address1 = value;
					RaisePropertyChanged("Address1");
				}
			}
		}

		public string Address2
		{
			get { return Model.Address2; }
			set
			{
				if (value != Model.Address2)
				{
					Model.Address2 = value;
					RaisePropertyChanged("Address2");
				}
			}
		}

		#region Microphone Volume

		public byte CurrentVolumeLeft
		{
			get { return Model.MicrophoneVolumeLeft.CurrentVolume; }
		}

		public byte CurrentVolumeRight
		{
			get { return Model.MicrophoneVolumeRight.CurrentVolume; }
		}

		#endregion

		#endregion

		#region Validation

		private bool IsNameTooShort(string name)
		{
			// Counts text elements after trimming, so a base letter plus a combining accent counts
			// as one. For example, " ab " has two elements and is too short.
			return System.Globalization.StringInfo.ParseCombiningCharacters(name.Trim()).Count() < 3;
		}

		private bool IsNameTooLong(string name)
		{
			// No trimming here, so surrounding spaces count toward the limit of 11 elements.
			return System.Globalization.StringInfo.ParseCombiningCharacters(name).Count() > 11;
		}

		public bool IsNameDuplicate()
		{
			// A name equal to the original, ignoring case, is never a duplicate. For example,
			// renaming "Home" to "home" passes.
			if (!HasNameChanged) return false;

			return _favoriteManager.Favorites.Any(x => Name.Equals(x.FriendlyName, StringComparison.OrdinalIgnoreCase));
		}

		public bool IsValidNameDuringEdit()
		{
			if (IsNameDuplicate()) return false; // This check prevents a name to be saved that is different from the current one but another with a duplicate name

			// Editing is valid only while the current hearing system is fully connected, so the
			// name rules alone are not enough.
			return !string.IsNullOrWhiteSpace(Name) && !IsNameTooShort(Name) && !IsNameTooLong(Name) && _hearingModel.CurrentHearingSystem.HearingSystemFullyConnected();
		}

		#endregion


		#region Properties

		public bool HasNameChanged
		{
			// Case-insensitive, matching the duplicate check.
			get { return !string.Equals(Name, OriginalModel.FriendlyName, StringComparison.OrdinalIgnoreCase); }
		}

		public bool HasLocationChanged
		{
			get { return Model.EqualsPosition(OriginalModel); }
		}

		public bool HasLocationEnabledChanged
		{
			get { return LocationEnabled != OriginalModel.LocationEnabled; }
		}

		public bool HasChanges
		{
			// True if any tracked change holds, including the externally set ShortcutChanged flag.
			get { return (HasNameChanged || HasLocationEnabledChanged || HasLocationChanged || ShortcutChanged); }
		}

		#endregion
	}
}
