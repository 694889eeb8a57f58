using System;

namespace Forum.Positioning
{
	/// <summary>
	/// A class holding a distance (which might be the sum of several measurements)
	/// and the weight of that distance.
	/// This is helpfull for various distance calculations and different weight models.
	/// </summary>
	public class WeightedDistance  : IValue, IComparable, IComparable<IValue>, IComparable<double>
	{
		public double Distance { get; protected set; }
		public double Weight { get; protected set; }
		public bool Summed { get; protected set;}

		public WeightedDistance (double distance, double weight)
		{
			this.Distance = distance;
			this.Weight = weight;
		}

		public WeightedDistance () { }


		#region Ivalue Methods

		public double Value {
			get {
				return this.Distance;
			}
		}

		#endregion Ivalue Methods

		#region IComparable methods

		public int CompareTo (double other)
		{
			// Ordering uses only Distance, so two values with different weights compare as equal.
			return this.Distance.CompareTo (other);
		}

		public int CompareTo (IValue other)
		{
			return this.Distance.CompareTo (other.Value);
		}

		/// <summary>
		/// Only IValue instances are comparable; anything else, including null, throws instead of
		/// sorting first.
		/// </summary>
		public int CompareTo (object obj)
		{
			var other = obj as IValue;
			if (other == null)
				throw new ArgumentException ("Cannot compare WeightedDistance to " + (obj == null ? "null" : obj.GetType ().Name));
			return CompareTo (other);
		}

		#endregion IComparable methods

		#region Distance Weighting Methods

		public IValue Plus (IValue other)
		{
			if (other is WeightedDistance)
				return Plus (other as WeightedDistance);
			else
				throw new ArgumentException ("Cannot add WeightedDistance and " + other.GetType ().Name);
		}

		/// <summary>
		/// Adds 'Distance' in 'other' to 'Distance' of 'this' and
		/// calculates the average weight beween their weights (weighted by the individual distances).
		/// </summary>
		/// <returns>The summed WeightedDistance.</returns>
		/// <param name="other">Other measurement (Distance).</param>
		public IValue Plus (WeightedDistance other)
		{
			// Weight is averaged in proportion to each distance, e.g. 2 (w 1.0) plus 6 (w 0.5)
			// gives distance 8, weight (2+3)/8 = 0.625. If both distances are zero the result
			// weight is NaN.
			return new WeightedDistance {
				Distance = this.Distance + other.Distance,
				Weight = (Weight * this.Distance + other.Weight * other.Distance) / (this.Distance + other.Distance),
				Summed = true
			};
		}

		/// <summary>
		/// Plain mean of distances and of weights, e.g. 4 (w 1) and 6 (w 0) gives 5 (w 0.5); the
		/// weights do not influence the distance.
		/// </summary>
		public WeightedDistance Average (WeightedDistance other)
		{
			return new WeightedDistance {
				Distance = (this.Distance + other.Distance) / 2,
				Weight = (Weight + other.Weight) / 2,
				Summed = true
			};
		}

		/// <summary>
		/// Distance is averaged by weight and weight by distance, e.g. 4 (w 1) and 6 (w 0) gives
		/// distance 4 and weight 4/10 = 0.4. Zero total weight yields NaN distance.
		/// </summary>
		public WeightedDistance WeightedAverage (WeightedDistance other)
		{
			return new WeightedDistance {
				Distance = (this.Distance * Weight + other.Distance * other.Weight) / (Weight + other.Weight),
				Weight = (Weight * this.Distance + other.Weight * other.Distance) / (this.Distance + other.Distance),
				Summed = true
			};
		}


		#endregion Distance Weighting Methods

		public override string ToString ()
		{
			return Distance.ToString () + " (" + Weight.ToString () + ")";
		}
	}
}
