using System;

namespace Forum.Positioning
{
    /// <summary>
    /// Running statistic of samples: count, average, average of squares, minimum and maximum.
    /// Each included sample is weighted by <see cref="AccumulationWeight"/> (plain mean here).
    /// </summary>
    public class StatisticalValue : IValue
    {
        public uint Count { get; protected set; }

        public double Average { get; protected set; }

        public double AverageSquared { get; protected set; }

        public double Minimum { get; protected set; } = double.PositiveInfinity;

        public double Maximum { get; protected set; } = double.NegativeInfinity;

        public StatisticalValue()
        {
        }

        public StatisticalValue(StatisticalValue copyFrom)
        {
            Count = copyFrom.Count;
            Average = copyFrom.Average;
            AverageSquared = copyFrom.AverageSquared;
            Minimum = copyFrom.Minimum;
            Maximum = copyFrom.Maximum;
        }

        public static StatisticalValue Zero()
        {
            return new StatisticalValue();
        }

        public static StatisticalValue[] Zero(int n)
        {
            var r = new StatisticalValue[n];
            for (int i = 0; i < n; i++)
                r[i] = new StatisticalValue();
            return r;
        }

        public double Value
        {
            get { return Average; }
        }

        /// <summary>
        /// Includes a sample and returns this instance.
        /// </summary>
        public StatisticalValue Include(double x)
        {
            var w = AccumulationWeight();
            Average += w * (x - Average);
            AverageSquared += w * (x * x - AverageSquared);
            Minimum = Math.Min(Minimum, x);
            Maximum = Math.Max(Maximum, x);
            if (Count < MaxCount())
                Count++;
            return this;
        }

        /// <summary>
        /// Pools the samples of another statistic into this one and returns this instance.
        /// </summary>
        public virtual StatisticalValue Include(StatisticalValue other)
        {
            double n = (double)Count + other.Count;
            if (n > 0)
            {
                Average = (Average * Count + other.Average * other.Count) / n;
                AverageSquared = (AverageSquared * Count + other.AverageSquared * other.Count) / n;
            }
            Minimum = Math.Min(Minimum, other.Minimum);
            Maximum = Math.Max(Maximum, other.Maximum);
            Count = (uint)Math.Min(n, MaxCount());
            return this;
        }

        /// <summary>
        /// Maximum likelihood variance (divides by the count).
        /// </summary>
        public double VarMle()
        {
            return Math.Max(AverageSquared - Average * Average, 0);
        }

        /// <summary>
        /// Unbiased variance (divides by count - 1); 0 below two samples.
        /// </summary>
        public virtual double Var()
        {
            return Count > 1 ? VarMle() * Count / (Count - 1) : 0;
        }

        /// <summary>
        /// Relative error of the variance estimate.
        /// </summary>
        public virtual double RelativeVarError()
        {
            return 0.5 / Math.Max(Count - 1.0, float.Epsilon);
        }

        /// <summary>
        /// Sum of two independent values: averages add, and so do variances.
        /// </summary>
        public IValue Plus(IValue other)
        {
            var o = other as StatisticalValue;
            if (o == null)
                throw new ArgumentException("Cannot add StatisticalValue and " + other.GetType().Name);
            var average = Average + o.Average;
            return new StatisticalValue
            {
                Count = Math.Min(Count, o.Count),
                Average = average,
                AverageSquared = VarMle() + o.VarMle() + average * average,
                Minimum = Minimum + o.Minimum,
                Maximum = Maximum + o.Maximum
            };
        }

        protected virtual uint MaxCount()
        {
            return uint.MaxValue;
        }

        protected virtual double AccumulationWeight()
        {
            return 1 / (Count + 1.0);
        }

        public override string ToString()
        {
            return Average + " (" + Count + ")";
        }
    }
}
