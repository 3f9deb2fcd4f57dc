/*
 * Pairs a feature value's name, which must not be null or empty, with the byte command id that
 * selects it; both are set only by the constructor, and ToString formats them as text.
 */
using System;

namespace Model
{
    public class FeatureValueDescriptor
    {
        public string Name
        {
            get;
            private set;
        }
        public byte CommandId
        {
            get;
            private set;
        }

        public FeatureValueDescriptor(string name, byte commandId)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Feature value must have a name");

            Name = name;
            CommandId = commandId;
        }

        public override string ToString()
        {
            return "(Name: '" + Name + "'"
                + ", CommandId: " + CommandId + ")";
        }
    }
}
