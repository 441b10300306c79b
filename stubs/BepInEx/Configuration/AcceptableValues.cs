// Stand-in for BepInEx.Configuration: AcceptableValueBase, AcceptableValueRange<T> and AcceptableValueList<T>.
using System;
using System.Globalization;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) => ValueType = valueType;

        public Type ValueType { get; }

        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue == null)
                throw new ArgumentNullException(nameof(maxValue));
            if (minValue == null)
                throw new ArgumentNullException(nameof(minValue));
            if (minValue.CompareTo(maxValue) >= 0)
                throw new ArgumentException("minValue has to be lower than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public virtual T MinValue { get; }
        public virtual T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
                return MinValue;
            if (MaxValue.CompareTo(value) < 0)
                return MaxValue;
            return value;
        }

        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null)
                throw new ArgumentNullException(nameof(acceptableValues));
            if (acceptableValues.Length == 0)
                throw new ArgumentException("At least one acceptable value is needed", nameof(acceptableValues));
            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)));
    }
}
