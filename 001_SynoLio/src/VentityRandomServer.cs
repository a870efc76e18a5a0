namespace SynoLio
{
	using System;
	using System.Linq;
	using MathNet.Numerics;
	using MathNet.Numerics.Random;
	using MathNet.Numerics.Distributions;

	/// <summary>
	/// Wraps one seeded thread-safe source so a run can be repeated by reusing InitialSeed.
	/// </summary>
	public class VentityRandomServer
	{
		public int InitialSeed { get; }

		private System.Random randomSource;

		public VentityRandomServer()
		{
			// A throwaway source picks a seed, then the real source is rebuilt from it so the seed
			// can be reported and replayed.
			this.randomSource  = new SystemRandomSource(threadSafe: true);
			this.InitialSeed = this.randomSource.Next();
			this.randomSource = new SystemRandomSource(this.InitialSeed, threadSafe: true);
		}

		public VentityRandomServer(int seed)
		{
			this.randomSource = new SystemRandomSource(seed, threadSafe: true);
			this.InitialSeed = seed;
		}

		public static VentityRandomServer GetRandomServer(int? seed)
		{
			if (seed.HasValue)
			{
				return new VentityRandomServer(seed.Value);
			}
			return new VentityRandomServer();
		}

		public double NextDouble()
		{
			return this.randomSource.NextDouble();
		}

		public int NextInt()
		{
			return this.randomSource.Next();
		}

		/// <summary>
		/// The upper bound is exclusive, as in System.Random.
		/// </summary>
		public int NextInt(int min, int max)
		{
			return this.randomSource.Next(min, max);
		}

		public double Random()
		{
			return this.randomSource.NextDouble();
		}

		public double Random_Normal(double mean, double stddev)
		{
			// Invalid inputs return NaN instead of throwing.
			if (double.IsNaN(mean) || double.IsNaN(stddev) || stddev < 0)
				return double.NaN;
			return Normal.Sample(this.randomSource, mean, stddev);
		}

		/// <summary>
		/// Resamples up to 2000 times for a value inside [min, max]; if none fits, a uniform value
		/// in the range is returned instead.
		/// </summary>
		public double Random_Normal(double mean, double stddev, double min, double max)
		{
			if (double.IsNaN(mean) || double.IsNaN(stddev) || stddev < 0)
				return double.NaN;

			// Draw up to the limit. If nothing, use Uniform.
			for (int i = 0; i < 2000; ++i)
			{
				var m = Normal.Sample(this.randomSource, mean, stddev);
				if (m >= min && m <= max)
				{
					return m;
				}
			}
			if (double.IsNaN(min) || double.IsNaN(max))
				return double.NaN;
			return this.Random_Uniform(min, max);
		}

		public double Random_Uniform(double from, double to)
		{
			var random = 0.0;
			random = this.randomSource.NextDouble();
			// Linear scale of a [0,1) draw; from 2 to 6 with a draw of 0.25 gives 3.
			return from + random * (to - from);
		}

		public double Random_Bernoulli(double prob)
		{
			if (double.IsNaN(prob))
				return double.NaN;
			// Probabilities outside [0,1] are clamped rather than rejected.
			if (prob < 0.0)
				prob = 0.0;
			else
				if (prob > 1.0)
				prob = 1.0;
			return MathNet.Numerics.Distributions.Bernoulli.Sample(this.randomSource, prob);
		}

		public double Random_Binomial(double prob, double trials)
		{
			try
			{
				// Trials are truncated toward zero, so 2.9 means 2 trials and anything under 1
				// gives 0.
				var n = (int)trials;
				if (n == 0)
				{
					return 0.0;
				}
				if (prob >= 0.0 && prob <= 1.0 && n >= 1)
				{
					return Binomial.Sample(this.randomSource, prob, n);
				}
				else
				{
					return double.NaN;
				}
			}
			catch (Exception e)
			{
				var message = e.Message;
				return double.NaN;
			}
		}

		public double Random_Exponential(double x)
		{
			return MathNet.Numerics.Distributions.Exponential.Sample(this.randomSource, x);
		}

		/// <param name="shape">Mean = shape/rate</param>
		/// <param name="rate">Variance = shape / rate^2</param>
		public double Random_Gamma(double shape, double rate)
		{
			return MathNet.Numerics.Distributions.Gamma.Sample(this.randomSource, shape, rate);
		}

		public double Random_Triangular(double lower, double upper, double peak)
		{
			return MathNet.Numerics.Distributions.Triangular.Sample(this.randomSource, lower, upper, peak);
		}

		public double Random_Beta(double a, double b)
		{
			return MathNet.Numerics.Distributions.Beta.Sample(this.randomSource, a, b);
		}

		public double Random_Weibull(double shape, double scale)
		{
			return MathNet.Numerics.Distributions.Weibull.Sample(this.randomSource, shape, scale);
		}

		public double Random_NegativeBinomial(double p, double n)
		{
			return MathNet.Numerics.Distributions.NegativeBinomial.Sample(this.randomSource, n, p);
		}

		/// <summary>
		/// This algorithm, from Numerical Recipes and on the web, chooses between two methods depending on
		/// the mean (direct multiplication of uniform deviates for small means, rejection sampling for large ones).
		/// It affords very accurate replication of a target mean and standard deviation, and a speed that is quite acceptable.
		/// Draws outside [min, max] are retried; if none fits, a uniform value in the range is returned.
		/// </summary>
		public double Random_Poisson(double x, double min, double max)
		{
			// Draw up to the limit. If nothing, use Uniform.
			for (int i = 0; i < 2000; ++i)
			{
				double y, k;
				// Below a mean of 12 the product method is used; its cost grows with the mean,
				// which is why larger means switch to rejection.
				if (x < 12.0)
				{
					// Algorithm: count uniform random numbers from 0 to x. The count is a valid Poisson number.
					Double c = Math.Exp(-x);
					y = -1;
					k = 1.0;
					do
					{
						y++;
						k *= this.randomSource.NextDouble();
					} while (k > c);
				}
				else
				{
					// Normal Numerical Recipes algorithm based on accept-reject sampling relative to the Lorentz distribution.
					var sq = Math.Sqrt(2.0 * x);
					var log_x = Math.Log(x);
					var c = x * log_x - RandomServer.gammln(x + 1.0);
					while (true)
					{
						var arctan = Math.Tan(Math.PI * this.randomSource.NextDouble());
						y = sq * arctan + x;
						// A negative candidate is rejected and redrawn, since a Poisson count
						// cannot be negative.
						if (y < 0)
							continue;
						y = Math.Floor(y);
						k = 0.9 * (1 + arctan * arctan) * Math.Exp(y * log_x - RandomServer.gammln(y + 1.0) - c);
						if (!(this.randomSource.NextDouble() > k))
							break;
					}
				}
				if (y >= min && y <= max)
				{
					return y;
				}
			}
			return this.Random_Uniform(min, max);
		}

		/// <summary>
		/// This algorithm, from Numerical Recipes and on the web, chooses between two methods depending on
		/// the mean (direct multiplication of uniform deviates for small means, rejection sampling for large ones).
		/// It affords very accurate replication of a target mean and standard deviation, and a speed that is quite acceptable.
		/// </summary>
		public double Random_Poisson(double x)
		{
			double y, c;
			if (x < 12.0)
			{
				// Algorithm: count uniform random numbers from 0 to x. The count is a valid Poisson number.
				Double lim = Math.Exp(-x);
				y = -1;
				c = 1.0;
				do
				{
					y++;
					c *= this.randomSource.NextDouble();
				} while (c > lim);
			}
			else
			{
				// Normal Numerical Recipes algorithm based on accept-reject sampling relative to the Lorentz distribution.
				var sq = Math.Sqrt(2.0 * x);
				var log_x = Math.Log(x);
				var lim = x * log_x - RandomServer.gammln(x + 1.0);
				while (true)
				{
					var arctan = Math.Tan(Math.PI * this.randomSource.NextDouble());
					y = sq * arctan + x;

					// Discard y if it is negative, because Poisson values cannot be negative.
					if (y < 0)
						continue;
					if (double.IsNaN(y))
						return double.NaN;
					y = Math.Floor(y);
					c = 0.9 * (1 + arctan * arctan) * Math.Exp(y * log_x - RandomServer.gammln(y + 1.0) - lim);
					if (!(this.randomSource.NextDouble() > c))
						break;
				}
			}
			return y;
		}

		/// <summary>
		/// Applies a sampling approach based on the input requirements and weight (if any) of each input state.
		/// </summary>
		/// <returns>-1 if no good input is present</returns>
		public int GetRandomSample(ProcessListStatus[] inputStatuses)
		{
			// Returns an index into inputStatuses, or -1 when none is picked.
			var randomPick = -1;
			var inputStatusesCount = inputStatuses.Length;
			if (inputStatusesCount < 1)
			{
				return -1; // FAIL
			}
			else if (inputStatusesCount == 1)
			{
				switch (inputStatuses[0])
				{
					case ProcessListStatus.Failed:
					case ProcessListStatus.Used:
						return -1;
					case ProcessListStatus.Ready:
					case ProcessListStatus.Passed:
						return 0;
				}
			}

			// Use random sampling with a finite number of attempts
			var numberOfSamples = 0;
			// At most 10 random probes, or one per entry if there are fewer, so a Ready or Passed
			// entry can still be missed and -1 returned.
			var tryCount = 10;
			if (inputStatusesCount < tryCount)
			{
				tryCount = inputStatusesCount;
			}
			while (numberOfSamples++ < tryCount)
			{
				// NextDouble is below 1, so the pick is always a valid index.
				randomPick = (int)(this.randomSource.NextDouble() * inputStatusesCount);
				switch (inputStatuses[randomPick])
				{
					case ProcessListStatus.Ready:
					case ProcessListStatus.Passed:
						return randomPick; // Found one
				}
			}
			return -1;        // Failed to find one
		}
		/// <summary>
		/// Applies a sampling approach based on the input requirements and weight (if any) of each input state.
		/// </summary>
		/// <returns>-1 if no good input is present</returns>
		public int GetRandomWeightedSample(ProcessListStatus[] inputStatuses, double[] cumulativeWeights, double totalWeight, int count)
		{
			var numberOfSamples = 0;
			// At most 3 probes, or fewer when count is smaller.
			var tryCount = 3;
			if (count < tryCount)
			{
				tryCount = count;
			}
			while (numberOfSamples++ < tryCount)
			{
				// Pick a random number between 0..1, then adjust it by the total weight
				var randomPick = this.randomSource.NextDouble();
				var scaledRandom = totalWeight * randomPick;

				//Adjust the index to be closest to where the cumulative weight is just above this value
				var index = (int)(count * randomPick);
				if (cumulativeWeights[index] > scaledRandom)
				{
					//If too high, move lower until cumulative weight is just below
					if (index != 0)
					{
						while (cumulativeWeights[index - 1] > scaledRandom)
						{
							index--;
							if (index == 0)
								break;                  // Avoid exception.
						}
					}
				}
				else
				{
					//Else it could be too low, move higher until cumulative weight is just above
					while (cumulativeWeights[index] < scaledRandom)
						index++;
				}

				switch (inputStatuses[index])
				{
					case ProcessListStatus.Ready:
					case ProcessListStatus.Passed:
						return index; // Found one
				}
			}

			return -1; // Failed to find one
		}
	}
}
