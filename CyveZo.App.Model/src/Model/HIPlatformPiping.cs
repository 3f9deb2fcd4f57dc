/*
 * Static registry that routes changes between BLE properties and the model. Pipes are indexed by
 * their instrument property types and their model property names; a per-instrument bit vector
 * keyed by UUID marks which pipe is mid-update, so a model change caused by a device update is not
 * sent back. Pipe methods are found by reflection because pipes are stored as object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BLE.HI;
using Common;

namespace Model
{
	public static class HIPlatformPiping
	{
		/// <summary>
		/// Maps each BLE property type to its pipe; Dictionary.Add throws when two pipes claim one
		/// type, which fails the static constructor.
		/// </summary>
		static Dictionary<Type, Object> pipes = new Dictionary<Type, object>();

		/// <summary>
		/// Maps a model property name to its pipe; pipes with an empty ModelProperties list never
		/// appear here.
		/// </summary>
		static Dictionary<string, Object> physicalPipes = new Dictionary<string, Object>();

		/// <summary>
		/// Reflection lookups are cached per property type and per model property name, so each
		/// method search runs once per key.
		/// </summary>
		static Dictionary<Type, MethodInfo> valueChangedMethodMap = new Dictionary<Type, MethodInfo>();
		static Dictionary<string, BitVector> updateFlagMap = new Dictionary<string, BitVector>();
		static Dictionary<string, MethodInfo> applyChangedMethodMap = new Dictionary<string, MethodInfo>();

		static Dictionary<object, int> propertyToIndex = new Dictionary<object, int>();
		static int lastPipeIndex = 0;
		
		/// <summary>
		/// Registration order fixes each pipe's index: the first pipe gets 0 and the nineteenth
		/// gets 18.
		/// </summary>
		static HIPlatformPiping()
		{
			Register(new HIAvailableProgramsPipe());
			Register(new HIBatteryPipe());
			Register(new HICurrentActiveProgramPipe());
			Register(new HIGainDataPipe());
			Register(new HIAttenuationDefaults());
			Register(new HILedPipe());
			Register(new HIEnableStickyVCPipe());
			Register(new HIMelodyPipe());
			Register(new HIMicrophoneAttenuationPipe());
			Register(new HIStandardFeaturePipe());
			Register(new HIStandardFeaturesPipe());
			Register(new HIStatePipe());
			Register(new HIStreamAttenuationPipe());
			Register(new HIStreamStatusPipe());
			Register(new HIStreamTypePipe());
			Register(new HIReceiverInEarPipe());
			Register(new Model.PlatformBinding.Pipes.HISealingPipe());
			Register(new Model.PlatformBinding.Pipes.HIFactoryResetPipe());
			Register(new HIActiveVentPipe());
		}

		static void Register<T>(HIPlatformInstrumentPipe<T> pipe) where T : class, IHIProperty
		{
			foreach (var type in pipe.InstrumentProperties)
			{
				pipes.Add(type, pipe);
			}

			foreach (var prop in pipe.ModelProperties)
			{
				physicalPipes.Add(prop, pipe);
			}
			propertyToIndex.Add(pipe, lastPipeIndex++);
			pipe.Index = lastPipeIndex - 1;
		}

		static internal void PipeToModelInstrument(IPlatformHolder root, IHIProperty property, HearingInstrument instrument)
		{
			object pipe;
			if (pipes.TryGetValue(property.GetType(), out pipe))
			{
				BitVector instrumentBitVector = GetBitVectorForInstrument(instrument);
				var index = propertyToIndex[pipe];
				// While the flag is raised, any PipeToPhysicalInstrument call for this instrument
				// and pipe is skipped.
				instrumentBitVector[index] = true;

				MethodInfo mi;
				if (!valueChangedMethodMap.TryGetValue(property.GetType(), out mi))
				{
					var ms = pipe.GetType().GetRuntimeMethods();
					foreach (var m in ms)
					{
						if (m.Name == nameof(HIPlatformInstrumentPipe<IHIProperty>.InvokeValueChanged))
						{
							mi = m;
							valueChangedMethodMap.Add(property.GetType(), mi);
							break;
						}
					}
				}

				if (mi != null)
					mi?.Invoke(pipe, new object[] { root, property, instrument });
				else
					root.LookupProperty(property.GetType())?.ValueChanged();
				instrumentBitVector[index] = false;
			}
			else
				root.LookupProperty(property.GetType())?.ValueChanged();
		}
		
		static internal void PipeToPhysicalInstrument(IHIPlatform platform, HearingInstrument instrument, string property)
		{
			object pipe;
			if (physicalPipes.TryGetValue(property, out pipe))
			{
				BitVector instrumentBitVector = GetBitVectorForInstrument(instrument);
				var index = propertyToIndex[pipe];
				if (!instrumentBitVector[index])
				{
					MethodInfo mi;
					if (!applyChangedMethodMap.TryGetValue(property, out mi))
					{
						var ms = pipe.GetType().GetRuntimeMethods();
						foreach (var m in ms)
						{
							if (m.Name == nameof(HIPlatformInstrumentPipe<IHIProperty>.InvokeApplyValue))
							{
								mi = m;
								applyChangedMethodMap.Add(property, mi);
								break;
							}
						}
					}

					// InvokeApplyValue is async void, so this call returns before the device write
					// finishes.
					mi?.Invoke(pipe, new object[] { platform, instrument });
				}
			}
		}
		
		static internal BitVector GetBitVectorForInstrument(HearingInstrument instrument)
		{
			BitVector updateFlags;
			if (!updateFlagMap.TryGetValue(instrument.UUID, out updateFlags))
			{
				// Sized by lastPipeIndex, which is final once the static constructor has run.
				updateFlags = new BitVector(lastPipeIndex);
				updateFlagMap.Add(instrument.UUID, updateFlags);
			}

			return updateFlags;
		}
	}
}
