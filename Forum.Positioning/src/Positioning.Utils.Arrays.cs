/*
 * Collects extension helpers that convert between numeric matrix types, parse lists of strings
 * into numbers, dates, enums and hex values, render matrices and sequences as text, and maintain
 * index permutations that keep parallel lists sorted. The ordering helpers share one convention:
 * an order list holds indexes into a values list. GetOrderBy builds such a list, UpdateOrdering
 * repairs it after one value changes, and ApplyOrder rearranges the data itself.
 * DescribeCollection chains Hysteresis, which runs DoubtGuidedHysteresisNext over each element,
 * with UseHistogram and the run-length ToText to produce a summary string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Forum.Positioning
{
	public static class ExtensionsArrayConversion
	{
		public static double[,] ToDouble(this float[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new double[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = (double) x[r, c];

			return value;
		}

		/// <summary>
		/// Every int, sbyte and byte fits a double exactly, but longs beyond 2^53 in magnitude
		/// round to the nearest representable double.
		/// </summary>
		public static double[,] ToDouble(this long[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new double[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c];
			return value;
		}

		public static double[,] ToDouble(this int[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new double[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c];
			return value;
		}
		public static double[,] ToDouble(this sbyte[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new double[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c];
			return value;
		}

		public static double[,] ToDouble(this byte[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new double[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c];
			return value;
		}

        /// <summary>
        /// Compares two character sequences while skipping the ignored characters, reading both
        /// filtered sequences in step and stopping at the first mismatch. The same reference,
        /// including both null, counts as equal; one null alone does not. With no ignore set given,
        /// carriage return and line feed are skipped, so "a\r\nb" equals "a\nb".
        /// </summary>
        public static bool EqualsIgnoreSome(this IEnumerable<char> x, IEnumerable<char> y, params char[] ignoreThese)
        {
            if (x == y)
                return true;
            if (x == null || y == null)
                return false;

            if (ignoreThese == null || ignoreThese.Length == 0)
                ignoreThese = new char[] { '\r', '\n' };

            var xChars = x.Where(c => !ignoreThese.Contains(c)).GetEnumerator();
            var yChars = y.Where(c => !ignoreThese.Contains(c)).GetEnumerator();

            while (xChars.MoveNext())
            {
                if (!yChars.MoveNext())
                    return false;
                if (xChars.Current != yChars.Current)
                    return false;
            }

            // x is exhausted; the sequences match only if y has no remaining kept characters
            // either.
            return !yChars.MoveNext();
        }

        /// <summary>
        /// Parses every string with the TryParseDouble helper and puts fallBack in its slot when
        /// parsing fails, so the result keeps one entry per input at the same position.
        /// </summary>
        public static List<double> ToDouble(this IList<string> numbers, double fallBack = double.NaN)
        {
            var buffer = new List<double>(numbers.Count);
            foreach (var s in numbers)
            {
                double v;
                var success = s.TryParseDouble(out v);
                buffer.Add(success ? v : fallBack);
            }
            return buffer;
        }

        /// <summary>
        /// Same as the double version but with int.TryParse; with the default fallBack of 0, an
        /// unparsable entry and a literal "0" give the same result.
        /// </summary>
        public static List<int> ToInt(this IList<string> numbers, int fallBack = 0)
        {
            var buffer = new List<int>(numbers.Count);
            foreach (var s in numbers)
            {
                int v;
                var success = int.TryParse(s, out v);
                buffer.Add(success ? v : fallBack);
            }
            return buffer;
        }

        /// <summary>
        /// Converts each string through the private ToDateTime below, so entries it cannot read
        /// become fallBack.
        /// </summary>
        public static List<DateTime> ToDateTime(this IList<string> times, DateTime fallBack = default(DateTime))
        {
            var buffer = new List<DateTime>(times.Count);
            foreach (var s in times)
            {
                var dt = s.ToDateTime(fallBack);
                buffer.Add(dt);
            }
            return buffer;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on a name that is not a member, and T has
        /// no constraint, so a non-enum T throws as well; one bad string fails the whole call.
        /// </summary>
        public static IList<T> ToEnums<T>(this ICollection<string> strings)
        {
            var buffer = new List<T>(strings.Count);
            foreach (var s in strings)
            {
                var val = (T)Enum.Parse(typeof(T), s);
                buffer.Add(val);
            }
            return buffer;
        }

		/// <summary>
		/// Tries three readings in order: the trimmed string as a hexadecimal tick count, then
		/// DateTime.TryParse as is, then with every dot turned into a colon. A positive hex value
		/// wins, so a string made only of hex digits, such as "1234", becomes ticks rather than a
		/// parsed time.
		/// </summary>
		private static DateTime ToDateTime(this string str, DateTime fallBack = default(DateTime))
		{
			// "hh:mm:ss.fffz"
			str = str.Trim();
			DateTime time;
			// HexToLong returns 0 for non-hex text and for strings over 16 characters, and a
			// 16-digit value starting with 8 or above comes out negative, so both drop to the text
			// parsing below.
			var hexValue = str.HexToLong();
			if (hexValue > 0)
				time = new DateTime(hexValue, DateTimeKind.Utc);
			else if (DateTime.TryParse(str, out time))
				return time;
			else
			{
				var str1 = str.Replace('.', ':');
				if (!DateTime.TryParse(str1, out time))
				{
					// Last try: keep the colon form for all but the final three characters and
					// restore those three from the trimmed original, so a dot among them survives;
					// strings shorter than three characters give fallBack.
					var ix = str1.Length - 3;
					if (ix < 0)
						return fallBack;
					str1 = str1.Substring(0, ix) + str.Substring(ix);
					return time = DateTime.TryParse(str1, out time) ? time : fallBack;
				}
			}
			return time;
		}

		/// <summary>
		/// Follows the same sequence as ToDateTime but uses TryParseHex, so any string it accepts,
		/// up to 16 digits and including "0", is taken as ticks.
		/// </summary>
		public static bool TryParseDateTime(this string str, out DateTime time)
		{
			str = str.Trim();

			bool Success;
			long hexValue;
			if (Success = str.TryParseHex(out hexValue))
				time = new DateTime(hexValue, DateTimeKind.Utc);
			else if (!(Success = DateTime.TryParse(str, out time)))
			{
				var str1 = str.Replace('.', ':');
				if (!(Success = DateTime.TryParse(str1, out time)))
				{
					var ix = str1.Length - 3;
					if (ix >= 0)
					{
						str1 = str1.Substring(0, ix) + str.Substring(ix);
						Success = DateTime.TryParse(str1, out time);
					}
				}
				time = Success ? time : default(DateTime);
			}
			// Success holds the outcome of the last attempt made, and on the text-parsing path a
			// failure leaves time at default(DateTime).
			return Success;
		}

		/// <summary>
		/// Splits text and appends each piece to A, converted with Convert.ChangeType; a piece that
		/// is blank or fails to convert appends failedToken instead, so A gains one entry per piece
		/// in order. Returns how many pieces failed.
		/// </summary>
		public static int TryParse<T>(this List<T> A, string text, T failedToken, string[] separator = null, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
		{
			// The list's Capacity, not its Count, caps the number of pieces: String.Split stops at
			// that count and leaves the rest of the text in the last piece, and a capacity of 0
			// yields no pieces and a return of 0.
			var nFiles = A.Capacity;

			// Default separators are space, semicolon, newline and tab.
			if (separator == null || separator.Length == 0)
				separator = new[] {" ", ";", "\n", "\t"};

			var entries = text.Split(separator, nFiles, options);
			if (entries == null)
				return 0;

			int nFail = 0;
			foreach (var item in entries)
			{
				var success = false;
				// With StringSplitOptions.None, empty pieces reach here and are counted as
				// failures.
				if (!string.IsNullOrWhiteSpace(item))
				{
					try
					{
						var v = (T)Convert.ChangeType(item, typeof(T));
						A.Add(v);
						success = true;
					}
					catch
					{
						success = false;
					}
				}
				if (!success)
				{
					nFail++;
					A.Add(failedToken);
				}
			}
			return nFail;
		}

        /// <summary>
        /// Returns fallBack when the string is longer than 16 characters or Convert.ToInt64 rejects
        /// it; the length cap matches the 16 hex digits of a 64-bit value.
        /// </summary>
        private static long HexToLong(this string str, long fallBack = 0)
        {
            var v = fallBack;
            if (str.Length <= 16)
                try
                {
                    v = Convert.ToInt64(str, 16);
                }
                catch
                {
                    v = fallBack;
                }
            return v;
        }

		/// <summary>
		/// Unlike TryParseHex, result is left untouched on failure, so the caller's prior value
		/// survives.
		/// </summary>
		public static bool TryHexToLong(this string str, ref long result)
		{
			bool Success = str.Length <= 16;
			if (Success)
				try
				{
					result = Convert.ToInt64(str, 16);
				}
				catch
				{
					Success = false;
				}
			return Success;
		}

        /// <summary>
        /// Each TryParseHex overload caps the length at the hex digit count of its type (16, 8, 4
        /// or 2), zeroes result first and swallows any conversion exception, so result is 0
        /// whenever it returns false. Signed types read a full-width value as two's complement, so
        /// "FFFFFFFF" gives int -1.
        /// </summary>
        public static bool TryParseHex(this string str, out long result)
		{
		    bool Success = false;
            result = 0L;
			if (str.Length <= 16)
				try
				{
                    result = Convert.ToInt64(str, 16);
                    Success = true;
				}
				catch { }
		    return Success;
		}

        public static bool TryParseHex(this string str, out ulong result)
        {
            bool Success = false;
            result = 0L;
            if (str.Length <= 16)
                try
                {
                    result = Convert.ToUInt64(str, 16);
                    Success = true;
                }
                catch { }
            return Success;
        }
        public static bool TryParseHex(this string str, out int result)
        {
            bool Success = false;
            result = 0;
            if (str.Length <= 8)
                try
                {
                    result = Convert.ToInt32(str, 16);
                    Success = true;
                }
                catch { }
            return Success;
        }

        public static bool TryParseHex(this string str, out uint result)
        {
            bool Success = false;
            result = 0U;
            if (str.Length <= 8)
                try
                {
                    result = Convert.ToUInt32(str, 16);
                    Success = true;
                }
                catch { }
            return Success;
        }

        public static bool TryParseHex(this string str, out ushort result)
        {
            bool Success = false;
            result = 0;
            if (str.Length <= 4)
                try
                {
                    result = Convert.ToUInt16(str, 16);
                    Success = true;
                }
                catch { }
            return Success;
        }

        public static bool TryParseHex(this string str, out byte result)
        {
            bool Success = false;
            result = 0;
            if (str.Length <= 2)
                try
                {
                    result = Convert.ToByte(str, 16);
                    Success = true;
                }
                catch { }
            return Success;
        }

		/// <summary>
		/// Narrowing cast per element: values lose precision beyond float's roughly seven
		/// significant digits, and magnitudes past float's range become infinity.
		/// </summary>
		public static float[,] ToFloat(this double[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new float[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = (float)x[r, c];
			return value;
		}

		/// <summary>
		/// Element conversion is delegated to the scalar ToLong extension; the ToInt, ToSbyte and
		/// ToUbyte matrix versions below do the same with their own scalar helpers.
		/// </summary>
		public static long[,] ToLong(this double[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new long[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c].ToLong();
			return value;
		}

		/// <summary>
		/// Passes int.MinValue to the scalar ToInt helper for every element, as the one-dimensional
		/// ToInt below also does.
		/// </summary>
		public static int[,] ToInt(this double[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new int[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c].ToInt(int.MinValue);
			return value;
		}

		public static sbyte[,] ToSbyte(this double[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);

			var value = new sbyte[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c].ToSbyte();
			return value;
		}

		public static byte[,] ToUbyte(this double[,] x)
		{
			var nRows = x.GetLength(0);
			var nCols = x.GetLength(1);
			var value = new byte[nRows, nCols];

			for (var r = 0; r < nRows; r++)
				for (var c = 0; c < nCols; c++)
					value[r, c] = x[r, c].ToUbyte();
			return value;
		}

		public static int[] ToInt(this double[] x)
		{
			var nRows = x.Length;

			var value = new int[nRows];

			for (var r = 0; r < nRows; r++)
				value[r] = x[r].ToInt(int.MinValue);
			return value;
		}

		/// <summary>
		/// Returns the source itself when it already is a read-only dictionary, so later changes to
		/// that source show through; only other sequences are copied, and on duplicate keys the
		/// last value wins.
		/// </summary>
		public static IReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(
			this IEnumerable<KeyValuePair<TKey, TValue>> me)
		{
			var dict = me as IReadOnlyDictionary<TKey, TValue>;
			if (dict != null) return dict;

			dict = me as Dictionary<TKey, TValue>;
			if (dict != null) return dict;

			dict = me as IDictionary<TKey, TValue> as IReadOnlyDictionary<TKey, TValue>;
			if (dict != null) return dict;

			var buffer = new Dictionary<TKey, TValue>();
			foreach (var kvp in me)
				buffer[kvp.Key] = kvp.Value;
			return buffer;
		}


		/// <summary>
		/// Writes each row as rounded values, each followed by the column separator including the
		/// last, then the row separator. Math.Round uses banker's rounding, so 2.5 with 0 decimals
		/// prints 2, and numbers format with the current culture.
		/// </summary>
		public static StringBuilder ToText(this double[,] matrix, int nDecimals, string coloumnSeparator = " ", string rowSeparator = "\n")
		{
			var buffer = new StringBuilder();

			var rows = matrix.GetLength(0);
			var cols = matrix.GetLength(1);
			for (var r = 0; r < rows; r++)
			{
				for (var j = 0; j < cols; j++)
				{
					var val = matrix[r, j];
					buffer.Append(Math.Round(val, nDecimals) + coloumnSeparator);
				}
				buffer.Append(rowSeparator);
			}
			return buffer;
		}

		public static StringBuilder ToText<T>(this double[,] matrix, int nDecimals, IDictionary<T, int> indices, string coloumnSeparator = " ", string rowSeparator = "\n")
		{
			// Inverts the key-to-index map into an array indexed by position; the index values
			// must run from 0 to Count-1 without gaps, or the assignment throws or leaves default
			// entries.
			T[] keys = null;
			if (indices != null)
			{
				keys = new T[indices.Count];
				foreach (var kvp in indices)
				{
					keys[kvp.Value] = kvp.Key;
				}
			}

			var buffer = new StringBuilder();

			var rows = matrix.GetLength(0);
			var cols = matrix.GetLength(1);
			// The header row begins with one separator so the column labels line up after the
			// row-label column; keys labels both columns and rows, so it must cover the larger of
			// the two sizes.
			if (keys != null)
			{
				buffer.Append(coloumnSeparator);
				for (var j = 0; j < cols; j++)
					buffer.Append(keys[j] + coloumnSeparator);

				buffer.Append(rowSeparator);
			}
			for (var r = 0; r < rows; r++)
			{
				if (keys != null)
					buffer.Append(keys[r] + coloumnSeparator);
				for (var j = 0; j < cols; j++)
				{
					var val = matrix[r, j];
					buffer.Append(Math.Round(val, nDecimals) + coloumnSeparator);
				}
				buffer.Append(rowSeparator);
			}
			return buffer;
		}

		/// <summary>
		/// Joins items with the delimiter, printing null items as "null". When concatSymbol is
		/// given, a run of equal adjacent items is printed once, followed by the symbol and the run
		/// length: [1, 1, 1, 2] with ", " and ":" gives "1:3, 2".
		/// </summary>
		public static string ToText<T>(this IEnumerable<T> coll, string delimiter = " ", string concatSymbol = null) where T:IEquatable<T>
		{
			var buffer = new StringBuilder();
			var useSeparator = !string.IsNullOrEmpty(delimiter);
			var useConcat = !string.IsNullOrEmpty(concatSymbol);

			// ReSharper disable once InconsistentNaming
			var cv = default(T);
			int i = 0;
			int cvCount = 0;
			foreach (var item in coll)
			{
				var useComma = useSeparator && i != 0;
				// The first item always takes the plain branch, so cv starts from a real item
				// rather than default(T).
				if (useConcat && i != 0)
				{
					// A repeat only grows the run and skips i++, which does not matter because i
					// is only tested against 0.
					if (EqualityComparer<T>.Default.Equals(item, cv))
					{
						cvCount++;
						continue;
					}
					if (cvCount != 0)
					{
						buffer.Append(concatSymbol + (cvCount + 1));
						cvCount = 0;
					}
					if (useComma) buffer.Append(delimiter);
					buffer.Append((item != null ? item.ToString() : null) ?? "null");
					cv = item;
				}
				else
				{
					if (useComma) buffer.Append(delimiter);
					buffer.Append((item != null ? item.ToString() : null) ?? "null");
					cv = item;
				}
				i++;
			}
			// Flushes a run that reaches the end of the sequence.
			if (cvCount != 0)
			{
				buffer.Append(concatSymbol + (cvCount + 1));
				cvCount = 0;
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Fills positions 0 to n-1 with from, from+step, and so on; existing slots are overwritten
		/// and missing ones appended, while entries past n stay as they were. Example: [7, 7] with
		/// n 4, from 10 and step 2 gives [10, 12, 14, 16].
		/// </summary>
		public static TList ToCounters<TList>(this TList buffer, int n, int from = 0, int step = 1)
			where TList : IList<int>
		{
			var oldBufferCount = buffer.Count;

			for (int i = 0; i < n; i++)
				if (i < oldBufferCount)
					buffer[i] = i * step + from;
				else
					buffer.Add(i * step + from);

			return buffer;
		}

		/// <summary>
		/// Returns the indexes sorted by keys[index]; LINQ ordering is stable, so indexes with
		/// equal keys keep their input order. Every index must be valid for keys.
		/// </summary>
		public static IList<int> GetOrderBy<Tk>(this IList<int> indexes, IList<Tk> keys, bool descending = false)
			where Tk : IComparable<Tk>
		{
			var o_k = descending ? indexes.OrderByDescending(x => keys[x]) : indexes.OrderBy(x => keys[x]);
			IList<int> ret;
			// The ordered sequence is materialized into a list unless it already is one.
			if (!((o_k as IList<int>) is IList<int>))
				ret = o_k.ToList();
			else ret = (IList<int>)o_k;
			return ret;
		}

		/// <summary>
		/// Permutes a in place so that a[i] becomes the old a[order[i]]; the returned array is the
		/// copy made before permuting, so it holds a's original contents.
		/// </summary>
		public static T[] ApplyOrder<T>(this IList<int> order, IList<T> a)
		{
			T[] b = null;
			ApplyOrder(order, a, ref b);
			return b;
		}

		/// <summary>
		/// order must hold indexes below a.Count, and only the first min(a.Count, order.Count)
		/// positions are rewritten; a long enough buffer is reused. Example: a = [x, y, z] with
		/// order = [2, 0, 1] leaves a = [z, x, y] and buffer = [x, y, z].
		/// </summary>
		public static void ApplyOrder<T>(this IList<int> order, IList<T> a, ref T[] buffer)
		{
			var n = Math.Min(a.Count, order.Count);
			if (buffer == null || buffer.Length < a.Count)
				buffer = new T[a.Count];

			// The copy is needed because a is overwritten while still being read; reading from a
			// directly would pick up values already moved.
			a.CopyTo(buffer, 0);

			for (int i = 0; i < n; i++)
				a[i] = buffer[order[i]];
		}

		public static void Clear(this double[,] mat, double def = 0.0)
		{
			var nRows = mat.GetLength(0);
			var nCols = mat.GetLength(1);
			for (int r = 0; r < nRows; r++)
				for (int c = 0; c < nCols; c++)
					mat[r, c] = def;
		}

		public static void Clear(this int[,] mat, int def = 0)
		{
			var N0 = mat.GetLength(0);
			var N1 = mat.GetLength(1);
			for (int r = 0; r < N0; r++)
				for (int c = 0; c < N1; c++)
					mat[r, c] = def;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Swap<T>(this IList<T> list, int a, int b)
		{
			T tmp = list[a];
			list[a] = list[b];
			list[b] = tmp;
		}

		/// <summary>
		/// Repairs order, an index list kept ascending by values, after only values[idx] has
		/// changed: it finds idx in order and moves it left or right by adjacent swaps until its
		/// neighbours are in order. idx must appear in order. Example: values [2, 1, 3] after
		/// values[0] dropped from 5 turns order [1, 2, 0] into [1, 0, 2].
		/// </summary>
		public static void UpdateOrdering<T>(this IList<int> order, int idx, IList<T> values)
			where T : IComparable<T>
		{
			int idxOfIndex = 0;
			while (idxOfIndex < order.Count)
			{
				if (order[idxOfIndex] == idx)
					break;
				idxOfIndex++;
			}

			// now update sorting
			while (idxOfIndex > 0)
			{
				if (values[order[idxOfIndex - 1]].CompareTo(values[order[idxOfIndex]]) > 0)
				{
					order.Swap(idxOfIndex, idxOfIndex - 1);
					idxOfIndex--;
				}
				else
					break;
			}
			// After a move to the left, the right-hand neighbour is larger, so at most one of the
			// two loops does any swapping.
			while (idxOfIndex < (order.Count - 1))
			{
				if (values[order[idxOfIndex + 1]].CompareTo(values[order[idxOfIndex]]) < 0)
				{
					order.Swap(idxOfIndex, idxOfIndex + 1);
					idxOfIndex++;
				}
				else
					break;
			}
		}

		/// <summary>
		/// Sorts keys and values together by key, using one index permutation for both so that
		/// pairs stay aligned, then rewrites valueOrder as its own indexes sorted by the reordered
		/// values. valueOrder is expected to hold each index of keys once, and Ty must be
		/// comparable at run time for the second sort.
		/// </summary>
		public static void UpdateKeyOrdering<T, Ty>(this IList<int> valueOrder, IList<T> keys, IList<Ty> values)
		{
			var temp = valueOrder.OrderBy(x => keys[x]).ToArray();
			temp.ApplyOrder(keys);
			temp.ApplyOrder(values);

			temp = valueOrder.OrderBy(x => values[x]).ToArray();
			for (var i = 0; i < temp.Length; i++)
				valueOrder[i] = temp[i];
		}

        /// <summary>
        /// Counts the non-null items into histogram, adding to any counts a passed-in histogram
        /// already holds. If wanted is default(T) it is set to the mode; otherwise its count is
        /// looked up. Returns that count and its share of the non-null items. Ties go to the value
        /// that first reaches the top count, so A, B, B, A yields B with 2 and 0.5. With no
        /// non-null items the share is 0/0, which is NaN.
        /// </summary>
        public static Tuple<int, float> UseHistogram<T>(this IEnumerable<T> me, ref T wanted, Dictionary<T,int> histogram = null) where T : IEquatable<T>
        {
            var max = 0;
            var total = 0;
            var doCount = !EqualityComparer<T>.Default.Equals(wanted, default(T));

            histogram = histogram ?? new Dictionary<T, int>();
            foreach (var item in me)
            {
                if (item == null)
                    continue;
                total++;
                var val = 0;
                if (histogram.ContainsKey(item))
                    val = histogram[item];
                ++val;
                // if we weren't looking for a specific value we track what
                // is the mode in collection
                // else we use the histogram later to retrieve the count
                if (!doCount && val > max)
                {
                    max = val;
                    wanted = item;
                }
                histogram[item] = val;
            }

            if (doCount)
            {
                if (!histogram.TryGetValue(wanted, out max))
                    max = 0;
            }
            return new Tuple<int, float>(max, max*1f/total);
        }

        /// <summary>
        /// Skips leading items that isDoubt flags, then feeds each later item through
        /// DoubtGuidedHysteresisNext and appends the smoothed value to buffer. The list must not be
        /// empty. Conviction starts at 1, so the first differing non-doubt item is adopted at once.
        /// Output has one entry per item after the starting one, so five items with no doubts give
        /// four entries.
        /// </summary>
        public static IList<T> Hysteresis<T>(this IList<T> list, int hysteresisLimit, Func<T, bool> isDoubt, IList<T> buffer = null) where T : IEquatable<T>
        {
            var n = list.Count;
            buffer = buffer ?? new List<T>(n);

            var conviction = 1;

            var current = list[0];

            var idx = 1;
            if (isDoubt != null)
                while (idx < n && isDoubt(current))
                    current = list[idx++];

            for (; idx < n; idx++)
            {
                // remove doubts
                var next = list[idx];
                // smooth out
                DoubtGuidedHysteresisNext(isDoubt, ref conviction, ref current, next, hysteresisLimit);
                buffer.Add(current);
            }
            return buffer;
        }

        /// <summary>
        /// Advances one step of a sticky filter: current switches to a different non-doubt next
        /// only once conviction is counted down to zero, and each match with current resets
        /// conviction to hysteresisLimit. Example with limit 3 and current A at conviction 3: B, B,
        /// B gives conviction 2, then 1, then 0 with current B. A doubtful current is replaced by
        /// next at once; a doubtful next never displaces a non-doubt current.
        /// </summary>
        public static void DoubtGuidedHysteresisNext<T>(this Func<T, bool> isDoubt, ref int conviction, ref T current, T next, int hysteresisLimit = 0) where T : IEquatable<T>
        {
            if (isDoubt == null)
                isDoubt = item => false;

            if (isDoubt(current))
            {
                current = next;
                if (isDoubt(current))
                {
                    conviction = 0;
                    return;
                }
            }

            var same = current.Equals(next);
            var iDo = isDoubt(next);
            if (same)
            {
                conviction = hysteresisLimit;
                current = next;
            }
            else if (!iDo && --conviction <= 0)
            {
                current = next;
                conviction = 0;
            }
        }

        /// <summary>
        /// Builds a three-line report: title, countThis and its share as a percentage, then the
        /// sorted items and the items in sequence order, both run-length encoded. Without a
        /// hysteresis limit or doubt test the list is copied as is; otherwise it is smoothed first.
        /// If countThis is default(T), it comes back set to the mode.
        /// </summary>
        public static string DescribeCollection<T>(this IList<T> list, out Tuple<int, float> stats, ref T countThis, string title = null, int hysteresisLimit = 0, Func<T, bool> isDoubt = null) where T : IEquatable<T>
        {
            List<T> working;
            if (hysteresisLimit <= 0 && isDoubt == null)
                working = list.ToList();
            else
            {
                working = new List<T>(list.Count);
                list.Hysteresis(hysteresisLimit, isDoubt, working);
            }

            var histogram = new Dictionary<T, int>();
            stats = working.UseHistogram(ref countThis, histogram);

            var ratio = stats.Item2;

            // The sequence-order text must be taken before Sort, which rearranges working in
            // place.
            var doubtText = "{" + working.ToText(", ", ":") + "}\n";
            working.Sort();
            // ratio.ToString("P") multiplies by 100 and adds the current culture's percent sign.
            var text = title + ": " + countThis + "=" + ratio.ToString("P") + "\n" +
                       "Summary {" + working.ToText(", ", ":") + "}\n" +
                       doubtText;
            return text;
        }
	}
}
