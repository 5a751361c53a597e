/*
 * Converts boxed numbers from parsed JSON to int or double, accepting both a boxed long and the
 * exact target type.
 */
namespace ZenteNix.JsonUtil {
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public static class Json {
		public static int CastInt(System.Object value)
		{   
			// A boxed long is unboxed and then narrowed, so 5L gives 5; any value other than a
			// boxed int, such as 5.0, throws InvalidCastException.
			return value is long ? (int) (long) value : (int) value;
		}

		public static double CastDouble(this System.Object value)
		{
			return value is long ? (double) (long) value : (double) value;
		}

		/// <summary>
		/// Lazy: each element is cast only when enumerated, so a bad element throws during
		/// iteration, not here.
		/// </summary>
		public static IEnumerable<int> CastInt(this IEnumerable source)
		{
			foreach (var element in source) yield return CastInt(element);
		}

		public static IEnumerable<double> CastDouble(this IEnumerable source)
		{
			foreach (var element in source) yield return CastDouble(element);
		}
	}
}
