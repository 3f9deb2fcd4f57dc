/*
 * Describes one feature by name, its position among the standard features, and an ordered list of
 * possible values, each a name with a command id. Lookups convert between a value's name, its list
 * index and its command id, using -1 for a value that is absent. The name and command id getters
 * turn -1 into null and StandardFeatures.StandardFeatureDisabled respectively, so a missing value
 * gives no exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public class FeatureDescriptor
    {
        public string Name
        {
            get;
            private set;
        }
        public int IndexInStandardFeatures
        {
            get;
            private set;
        }
        public List<FeatureValueDescriptor> FeatureValueDescriptors
        {
            get;
            private set;
        }
        /// <summary>
        /// Rejects a null or empty name and a null or empty value list. The list is kept by
        /// reference, so changes made by the caller or by RemoveFeatureValueWithName are shared.
        /// </summary>
        public FeatureDescriptor(string name, int indexInStandardFeatures, List<FeatureValueDescriptor> featureValueDescriptors)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Feature must have a name");
            if (featureValueDescriptors == null || featureValueDescriptors.Count == 0)
                throw new ArgumentException("A non-empty list of feature value descriptors must be provided");
            Name = name;
            IndexInStandardFeatures = indexInStandardFeatures;
            FeatureValueDescriptors = featureValueDescriptors;
        }

        /// <summary>
        /// Removes only the first value with that name; an unknown name changes nothing.
        /// </summary>
        internal void RemoveFeatureValueWithName(string name)
        {
            int index = GetIndexOfFeatureValueWithName(name);
            if (index != -1)
                FeatureValueDescriptors.RemoveAt(index);
        }

        /// <summary>
        /// Exact, case-sensitive match; returns -1 when no value has the name.
        /// </summary>
        public int GetIndexOfFeatureValueWithName(string name)
        {
            return FeatureValueDescriptors.FindIndex(fvd => fvd.Name == name);
        }
        /// <summary>
        /// -1 is accepted and gives null; any other index outside the list throws
        /// ArgumentException.
        /// </summary>
        public string GetNameForFeatureValueWithIndex(int index)
        {
            if (index != -1)
            {
                if (index < 0 || index >= FeatureValueDescriptors.Count)
                    throw new ArgumentException("A valid index must be provided");
            }
            return index == -1 ? null : FeatureValueDescriptors[index].Name; 
        }

        public int GetIndexOfFeatureValueWithCommandId(Byte commandId)
        {
            return FeatureValueDescriptors.FindIndex(fvd => fvd.CommandId == commandId);
        }

        /// <summary>
        /// -1 gives 0xFF, so GetCommandIdForFeatureValueWithName with an unknown name returns 0xFF
        /// rather than throwing.
        /// </summary>
        public Byte GetCommandIdForFeatureValueWithIndex(int index)
        {
            if (index != -1)
            {
                if (index < 0 || index >= FeatureValueDescriptors.Count)
                    throw new ArgumentException("A valid index must be provided");
            }
            return index == -1 ? StandardFeatures.StandardFeatureDisabled : FeatureValueDescriptors[index].CommandId;
        }

        /// <summary>
        /// An unknown command id gives index -1 and so null.
        /// </summary>
        public string GetNameForFeatureValueWithCommandId(Byte commandId)
        {
            int index = GetIndexOfFeatureValueWithCommandId(commandId);
            return GetNameForFeatureValueWithIndex(index);
        }

        public Byte GetCommandIdForFeatureValueWithName(string name)
        {
            int index = GetIndexOfFeatureValueWithName(name);
            return GetCommandIdForFeatureValueWithIndex(index);
        }

        public override string ToString()
        {
            return "(Name: '" + Name + "'"
                + ", IndexInStandardFeatures: " + IndexInStandardFeatures
                + ", FeatureValueDescriptors: " + string.Join(", ", FeatureValueDescriptors) + ")";
        }
    }
}
