/*
 * Keeps a static registry that links device property types and model property names to pipe
 * instances. The static constructor registers a fixed set of pipes in order, giving each a
 * consecutive index. PipeToModelInstrument handles device-to-model updates: it sets the pipe's bit
 * in the instrument's bit vector, invokes the pipe's InvokeValueChanged through reflection, and
 * then clears the bit. PipeToPhysicalInstrument handles model-to-device writes and skips any pipe
 * whose bit is set. The result is that model changes caused by an incoming device value are not
 * echoed back to the device. The per-UUID bit vectors are the only state the two directions share.
 */
using CyveZo.App.Common;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System;
using System.Collections.Generic;
using System.Reflection;
using CyveZo.App.Model.PlatformBinding.Pipes;

namespace CyveZo.App.Model
{
    public static class HIPlatformPiping
    {
        /// <summary>
        /// Device property type to pipe; filled from each pipe's InstrumentProperties.
        /// </summary>
        private static Dictionary<Type, object> pipes = new Dictionary<Type, object>();
        /// <summary>
        /// Model property name to pipe; filled from each pipe's ModelProperties.
        /// </summary>
        private static Dictionary<string, object> physicalPipes = new Dictionary<string, object>();
        /// <summary>
        /// Reflection cache keyed by property type, so two types served by one pipe each hold their
        /// own entry.
        /// </summary>
        private static Dictionary<Type, MethodInfo> valueChangedMethodMap = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// One update-flag vector per instrument UUID, created on first use.
        /// </summary>
        private static Dictionary<string, BitVector> updateFlagMap = new Dictionary<string, BitVector>();
        private static Dictionary<string, MethodInfo> applyChangedMethodMap = new Dictionary<string, MethodInfo>();
        private static Dictionary<object, int> propertyToIndex = new Dictionary<object, int>();
        /// <summary>
        /// Count of registered pipes, which is also the next free index and the length of every bit
        /// vector.
        /// </summary>
        private static int lastPipeIndex = 0;

        /// <summary>
        /// Registration order fixes the indices: the first pipe gets 0 and the twenty-first gets
        /// 20, leaving lastPipeIndex at 21.
        /// </summary>
        static HIPlatformPiping()
        {
            Register(new HIAvailableProgramsPipe());
            Register(new HIAvailableProgramVersionPipe());
            Register(new HIBatteryPipe());
            Register(new HICurrentActiveProgramPipe());
            Register(new HIGainDataPipe());
            Register(new HIAttenuationDefaults());
            Register(new HILedPipe());
            Register(new HIMelodyPipe());
            Register(new HIMicrophoneAttenuationPipe());
            Register(new HIStandardFeaturePipe());
            Register(new HIStandardFeaturesPipe());
            Register(new HIStatePipe());
            Register(new HIStreamAttenuationPipe());
            Register(new HIStreamStatusPipe());
            Register(new HIStreamTypePipe());
            Register(new HIReceiverInEarPipe());
            Register(new HISealingPipe());
            Register(new HIFactoryResetPipe());
            Register(new HICurrentActiveStreamProgramPipe());
            Register(new HIAccelerationTapConfigPipe());
            Register(new HIAuracastControlPointPipe());
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so two pipes that claim the same type or model
        /// name make the static constructor fail.
        /// </summary>
        private static void Register<T>(HIPlatformInstrumentPipe<T> pipe)
            where T: class, IHIProperty
        {
            foreach (var type in pipe.InstrumentProperties) {
                pipes.Add(type, pipe);
            }
            foreach (var type in pipe.ModelProperties) {
                physicalPipes.Add(type, pipe);
            }
            // The post-increment stores the old counter value, and the next line sets Index to
            // that same number.
            propertyToIndex.Add(pipe, lastPipeIndex++);
            pipe.Index = lastPipeIndex - 1;
        }

        internal static void PipeToModelInstrument(IPlatformHolder root, IHIProperty property, HearingInstrument instrument)
        {
            // Types with no pipe fall through to a plain model notification.
            if (pipes.TryGetValue(property.GetType(), out var handler)) {
                var bitVector = GetBitVectorForInstrument(instrument);
                int index = propertyToIndex[handler];
                // The bit stays set while the handler runs synchronously, and
                // PipeToPhysicalInstrument reads it to suppress the echo write.
                bitVector[index] = true;
                if (!valueChangedMethodMap.TryGetValue(property.GetType(), out var method)) {
                    // GetRuntimeMethods includes non-public methods, which is how the internal
                    // InvokeValueChanged is found by name.
                    foreach (var handlerMethod in handler.GetType().GetRuntimeMethods()) {
                        if (handlerMethod.Name == "InvokeValueChanged") {
                            method = handlerMethod;
                            valueChangedMethodMap.Add(property.GetType(), method);
                            break;
                        }
                    }
                }
                // When no method is found, nothing is cached, so the search repeats on the next
                // update of that type.
                if (method != null) {
                    method?.Invoke(handler, parameters: new object[] {root, property, instrument});
                } else {
                    root.LookupProperty(property.GetType())?.ValueChanged();
                }
                bitVector[index] = false;
            } else {
                root.LookupProperty(property.GetType())?.ValueChanged();
            }
        }

        internal static void PipeToPhysicalInstrument(IHIPlatform platform, HearingInstrument instrument, string property)
        {
            if (physicalPipes.TryGetValue(property, out var handler)) {
                var bitVector = GetBitVectorForInstrument(instrument);
                int index = propertyToIndex[handler];
                // A set bit means this pipe is applying a device value to this instrument, so the
                // model change is not written back.
                if (!bitVector[index]) {
                    if (!applyChangedMethodMap.TryGetValue(property, out var method)) {
                        foreach (var handlerMethod in handler.GetType().GetRuntimeMethods()) {
                            if (handlerMethod.Name == "InvokeApplyValue") {
                                method = handlerMethod;
                                applyChangedMethodMap.Add(property, method);
                                break;
                            }
                        }
                    }
                    // InvokeApplyValue is async void, so Invoke returns at its first await and the
                    // device write finishes later.
                    method?.Invoke(handler, parameters: new object[] {platform, instrument});
                }
            }
        }

        internal static BitVector GetBitVectorForInstrument(HearingInstrument instrument)
        {
            if (!updateFlagMap.TryGetValue(instrument.UUID, out var bitvector)) {
                // Sized with lastPipeIndex, which is final by then because all registration
                // happens in the static constructor.
                bitvector = new BitVector(lastPipeIndex);
                updateFlagMap.Add(instrument.UUID, bitvector);
            }
            return bitvector;
        }
    }
}
