/*
 * Builds view models for three sound features ("Pnr.Mode", "WindNoiseReduction" and
 * "Speech.Focus") from an embedded JSON catalogue, and keeps them in step with the selected
 * hearing program. The constructor resolves the hearing model and loads the catalogue chosen by
 * the instrument's product info. It then picks the three entries by name and turns each into an
 * SEFeatureViewModel. Update later decides, for each model, whether it is visible and enabled and
 * which values it shows. It also sets the default and selected values. The loaded SEFeaturesDAO is
 * kept because Update rebuilds value lists from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using MvvmCross.Platform;
using Newtonsoft.Json;
using System.Reflection;
using System.IO;
using Gandalf.ViewModels.FineTuning;
using System.Collections.ObjectModel;


namespace Gandalf.ViewModels.FineTuning
{
    public class SEViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        private SEFeatureViewModel pnr;
        private SEFeatureViewModel windNoise;
        private SEFeatureViewModel speechFocus;
        /// <summary>
        /// Passed to every SEFeatureViewModel this class creates.
        /// </summary>
        private FineTuningViewModel owner;

        public SEViewModel(FineTuningViewModel owner)
        {
            this.owner = owner;
            CreateSEFeatureModels();
        }

        public SEFeatureViewModel PNR {
            get {
                return pnr;
            }
        }

        public SEFeatureViewModel WindNoise {
            get {
                return windNoise;
            }
        }

        public SEFeatureViewModel SpeechFocus {
            get {
                return speechFocus;
            }
        }

        public SEFeaturesDAO SEFeaturesDAO { get; private set; }

        /// <summary>
        /// Runs from the constructor. If the catalogue resource is missing, LoadFeatures throws, so
        /// construction fails.
        /// </summary>
        void CreateSEFeatureModels()
        {
            IHearingModel hearingModel = Mvx.GetSingleton<IHearingModel>();

            SEFeaturesDAO = LoadFeatures(hearingModel);

            // Names are matched by exact string equality. An absent entry gives null, and
            // CreateFeature then returns a bare model.
            pnr = CreateFeature(SEFeaturesDAO.Features.FirstOrDefault(e => "Pnr.Mode" == e.FeatureName));
            windNoise = CreateFeature(SEFeaturesDAO.Features.FirstOrDefault(e => "WindNoiseReduction" == e.FeatureName));
            speechFocus = CreateFeature(SEFeaturesDAO.Features.FirstOrDefault(e => "Speech.Focus" == e.FeatureName));
        }

		/// <summary>
		/// The resource name depends on the product info of the best-state instrument, so the
		/// catalogue can differ between products. The whole stream is read and deserialized at
		/// once.
		/// </summary>
		public static SEFeaturesDAO LoadFeatures(IHearingModel hearingModel)
        {
            string seFeaturesResourceName =
               Resources.SEFeaturesResourceHelper.GetSEFeaturesResourceName(hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().Info.ProductInfo);
            var assembly = typeof(Resources.Strings).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream(seFeaturesResourceName);

            if (stream != null)
            {
                return JsonConvert.DeserializeObject<SEFeaturesDAO>(new StreamReader(stream).ReadToEnd());
            }
            else
            {
                throw new Exception($"Could not load Resources.sefeatures.json from the Assembly");
            }
        }

        /// <summary>
        /// Always returns a model. With null input it leaves FeatureName, Title and Values at
        /// SEFeatureViewModel's own defaults.
        /// </summary>
        SEFeatureViewModel CreateFeature(SEFeatureDAO features)
        {
            SEFeatureViewModel model = new SEFeatureViewModel(owner);

            if (features != null)
            {
                model.FeatureName = features.FeatureName;
                model.Title.Text = new Classes.StringsIds(features.FeatureNameKey);
                ObservableCollection<SEFeatureValueViewModel> values = new ObservableCollection<SEFeatureValueViewModel>();

                foreach (var value in features.Values)
                {
                    values.Add(CreateValue(value));
                }

                model.Values = values;
            }
            return model;
        }

        /// <summary>
        /// Copies the value-name list into an array. Update reads index 0 of that array as the
        /// value's identifier.
        /// </summary>
        static SEFeatureValueViewModel CreateValue(SEFeatureValueDAO value)
        {
            return new SEFeatureValueViewModel
                {
                    DisplayValue = new Classes.StringsIds(value.DisplayNameKey),
                    FeatureValues = value.ValueKeys.ToArray()
                };
        }

        /// <summary>
        /// Fixed order of pnr, speechFocus and windNoise. The identity checks in the overload below
        /// depend on these exact instances.
        /// </summary>
        internal void Update(IHearingSystem system, IProgramManager manager, Classes.IChargingManager chargingManager)
        {
            Update(system, manager, chargingManager, new SEFeatureViewModel[] { pnr, speechFocus, windNoise});
        }

        void Update(IHearingSystem system, IProgramManager programManager, Classes.IChargingManager chargingManager, SEFeatureViewModel[] models)
        {
            bool inDifferentPrograms = programManager.IsHiInTwoDifferentPrograms();
            bool isChargerPluggedIn = chargingManager.AnyCharging;
            IHearingInstrument instrument = system.GetHearingInstrumentWithBestAvailableState();
            IProgram program = instrument.GetSelectedProgram();

            foreach (var model in models)
            {
                // A feature is hidden when the instruments sit in two different programs and
                // nothing is charging. It is also hidden when the selected program has no
                // descriptor for it.
                if ((inDifferentPrograms && !isChargerPluggedIn) ||
                    program.GetFeatureDescriptorForFeatureWithName(model.FeatureName) == null)
                {
                    model.Visible = false;
                    continue;
                }

                model.Visible = true;

                // A visible feature stays disabled until the best-state instrument reports Ready.
                model.Enabled = (instrument.State == HearingInstrumentState.Ready);

                string current = program.GetCurrentFeatureValueNameForFeatureWithName(model.FeatureName);
                string personalizedFeatureValue = null;
                // The favourite's stored value, chosen by which of the three models this is, takes
                // precedence over the default. The program default is used when there is no
                // favourite or its value is null.
                var favorite = programManager.Favorite;
                if (favorite != null)
                {
                    if (model == pnr)
                    {
                        personalizedFeatureValue = favorite.NoiseValue;
                    }
                    else if (model == speechFocus)
                    {
                        personalizedFeatureValue = favorite.SpeechValue;
                    }
                    else if (model == windNoise)
                    {
                        personalizedFeatureValue = favorite.WindValue;
                    }
                }
                if (personalizedFeatureValue == null)
                {
                    personalizedFeatureValue = program.GetDefaultFeatureValueNameForFeatureWithName(model.FeatureName);
                }

                model.DefaultValue = personalizedFeatureValue;
                model.SelectedValue = current;

                // Iterates a copy because values are removed from the bound collection inside the
                // loop. The collection is refilled from the loaded features first when the program
                // supports a value it lacks, so a later Update with a richer program shows its
                // values again.
                var descriptors = program.GetFeatureDescriptorForFeatureWithName(model.FeatureName).FeatureValueDescriptors;
                // First assumes that the catalogue has an entry with this FeatureName. This holds
                // because the name came from that catalogue in CreateFeature.
                var features = SEFeaturesDAO.Features.First(e => e.FeatureName == model.FeatureName).Values;
                // Example: the catalogue has values A, B and C, and an earlier program supported
                // only A and B, so C was removed. The new program supports C, which is missing
                // from Values, so the list is rebuilt as A, B, C and then pruned below.
                if (features.Any(f => descriptors.Any(d => d.Name == f.ValueKeys.First()) && !model.Values.Any(v => v.FeatureValues[0] == f.ValueKeys.First())))
                {
                    model.Values.Clear();
                    foreach (var value in features)
                    {
                        model.Values.Add(CreateValue(value));
                    }
                }
                foreach (var value in model.Values.ToArray())
                {
                    // SingleOrDefault throws if the program lists two descriptors with the same
                    // name.
                    value.Enabled = descriptors.SingleOrDefault(e => e.Name == value.FeatureValues[0]) != null;
                    if (!value.Enabled)
                    {
						model.Values.Remove(value);
                    }
                }
            }
        }
    }
}
