using System;
using System.Linq;

namespace Forum.Positioning
{
    /// <summary>
    /// Implements a feedback filter where the accumulation of samples is limited by a fixed weight.
    /// </summary>
    public class FeedbackFilter : StatisticalValue
    {
        /// <summary>
        /// 1/weight is the effective sample count the filter can hold; for example, weight 0.1
        /// gives at most 10.
        /// </summary>
        private readonly double weight;

        public FeedbackFilter(double weight)
        {
            this.weight = weight;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackFilter"/> class, copying another instance.
        /// </summary>
        /// <param name="weight">The weight (&gt;1/uint.MaxValue, inf no accumulation at all)</param>
        /// <param name="copyFrom">The copy from.</param>
        public FeedbackFilter(double weight, StatisticalValue copyFrom) : base(copyFrom)
        {
            this.weight = weight;
        }

        public override StatisticalValue Include(StatisticalValue other)
        {
            throw new InvalidOperationException("Does not make sense to combine a FeedbackFilter with a " + other.GetType().Name);
        }

        public override double Var()
        {
            // Bessel-style correction with capped counts: at weight 0.1 with 20 samples,
            // VarMle*10/9; the tiny floor avoids division by zero at Count 1.
            return this.VarMle()*this.DCount()/this.DCount(-1, 5.562684646268003e-309);
        }

        public override double RelativeVarError()
        {
            // At weight 0.1 and Count >= 10 this gives 0.5/9; float.Epsilon keeps the divisor
            // above zero.
            return 0.5/this.DCount(-1, float.Epsilon);
        }

        public double DCount(double add, double min = 0)
        {
            return Math.Max(Math.Min(this.Count, 1/this.weight) + add, min);
        }

        public double DCount()
        {
            return Math.Min(this.Count, 1/this.weight);
        }

        protected override uint MaxCount()
        {
            return (uint) Math.Ceiling(1/this.weight);
        }

        protected override double AccumulationWeight()
        {
            // Averages plainly (1/(n+1)) until that drops below weight, then acts as an
            // exponential filter; for example, weight 0.1 gives 1/2, 1/3 ... 1/10, 0.1, 0.1.
            return Math.Max(1/(double)(this.Count + 1), this.weight);
        }
    }
}
