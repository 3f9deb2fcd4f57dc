using System;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// A row of labelled flags over bytes as a device sends them: flag 0 is the most significant
    /// bit of byte 0, flag 8 the most significant bit of byte 1, and so on.
    /// </summary>
    public class BitVector
    {
        private byte[] _data;
        private readonly string[] _labels;

        public BitVector(byte[] data)
            : this(data, data.Length * 8, null)
        {
        }

        public BitVector(int flagCount, string[] labels = null)
            : this(new byte[(flagCount + 7) / 8], flagCount, labels)
        {
        }

        /// <summary>
        /// Keeps the given bytes; shorter data than flagCount needs is padded with clear flags.
        /// </summary>
        public BitVector(byte[] data, int flagCount, string[] labels = null)
        {
            FlagCount = flagCount;
            _labels = labels;
            _data = Fit(data ?? new byte[0]);
        }

        public BitVector(BitVector other)
        {
            FlagCount = other.FlagCount;
            _labels = other._labels;
            _data = (byte[])other._data.Clone();
        }

        public int FlagCount { get; }

        public bool this[int index]
        {
            get
            {
                CheckIndex(index);
                return (_data[index / 8] & Mask(index)) != 0;
            }
            set
            {
                CheckIndex(index);
                if (value)
                {
                    _data[index / 8] |= Mask(index);
                }
                else
                {
                    _data[index / 8] &= (byte)~Mask(index);
                }
            }
        }

        /// <summary>
        /// Takes new bytes in place of the current ones, keeping count and labels.
        /// </summary>
        public void Wrap(byte[] data)
        {
            _data = Fit(data);
        }

        public void CopyTo(byte[] target, int index)
        {
            _data.CopyTo(target, index);
        }

        public byte[] ToArray() => (byte[])_data.Clone();

        public override bool Equals(object obj)
        {
            var other = obj as BitVector;
            if (other == null || other.FlagCount != FlagCount)
            {
                return false;
            }
            return Enumerable.Range(0, FlagCount).All(i => this[i] == other[i]);
        }

        public override int GetHashCode()
        {
            int hash = FlagCount;
            for (int i = 0; i < FlagCount; i++)
            {
                hash = hash * 31 + (this[i] ? 1 : 0);
            }
            return hash;
        }

        /// <summary>
        /// Two rows: the labels (or flag numbers), then each flag as 1 or 0 under its label.
        /// </summary>
        public override string ToString()
        {
            var header = new StringBuilder();
            var values = new StringBuilder();
            for (int i = 0; i < FlagCount; i++)
            {
                string label = _labels != null && i < _labels.Length ? _labels[i] : i.ToString();
                if (i > 0)
                {
                    header.Append(' ');
                    values.Append(' ');
                }
                header.Append(label);
                values.Append((this[i] ? "1" : "0").PadLeft(label.Length));
            }
            return header + "\n" + values;
        }

        private byte[] Fit(byte[] data)
        {
            int needed = (FlagCount + 7) / 8;
            if (data.Length >= needed)
            {
                return data;
            }
            var padded = new byte[needed];
            data.CopyTo(padded, 0);
            return padded;
        }

        private static byte Mask(int index) => (byte)(0x80 >> (index % 8));

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= FlagCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
