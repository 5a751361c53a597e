/*
 * Tests small helpers on their own: JSON number casts, Unix time conversion, random and
 * interpolated colors, and the bundle version history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZenteNix.JsonUtil;
using ZenteNix.SystemExtensions;
using ZenteNix.UnityUtilities;

namespace ZenteNix.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void JsonCastsTakeLongsAndExactTypesOnly()
		{
			Assert.Equal(5, Json.CastInt(5L));
			Assert.Equal(5, Json.CastInt(5));
			Assert.Equal(2.0, Json.CastDouble(2L));
			Assert.Equal(2.5, Json.CastDouble(2.5));
			// A double is refused even when whole, and a string is not parsed.
			Assert.Throws<InvalidCastException>(() => Json.CastInt(5.0));
			Assert.Throws<InvalidCastException>(() => Json.CastInt((object)"5"));
			// CastDouble takes long and double, but not int.
			Assert.Throws<InvalidCastException>(() => Json.CastDouble(2));
			Assert.Equal(new[] { 1, 2 }, new object[] { 1L, 2 }.CastInt());
			Assert.Equal(new[] { 1.0, 2.5 }, new List<object> { 1L, 2.5 }.CastDouble());
			var bad = new object[] { 1L, 2f }.CastDouble(); // deferred: throws when read
			Assert.Throws<InvalidCastException>(() => bad.ToList());
		}

		[Fact]
		public void UnixTimeRoundTripsToTheWholeSecond()
		{
			var t = new DateTime(2030, 1, 15, 12, 0, 0, DateTimeKind.Utc);
			Assert.Equal(1894708800L, t.GetUnixTime());
			Assert.Equal(1894708800L, t.ToLocalTime().GetUnixTime());
			// The 999 milliseconds are dropped, so the round trip lands on the whole second, with
			// Kind Utc.
			var back = DateTimeExtensions.FromUnixTime(t.AddMilliseconds(999).GetUnixTime());
			Assert.Equal(t, back);
			Assert.Equal(DateTimeKind.Utc, back.Kind);
			// Negative times truncate toward zero: 1.5 seconds before the epoch gives -1, not -2.
			Assert.Equal(-1L, new DateTime(1969, 12, 31, 23, 59, 58, 500, DateTimeKind.Utc).GetUnixTime());
		}

		[Fact]
		public void ColorsComeOpaqueFromTheGivenRandomAndLerpPerChannel()
		{
			System.Random rng = new System.Random(7), same = new System.Random(7);
			var c = ColorUtils.GetRandom(rng);
			// Red, green and blue are the next three draws of the given Random, in that order, and
			// alpha is 1.
			Assert.Equal(new[] { (float)same.NextDouble(), (float)same.NextDouble(), (float)same.NextDouble(), 1f }, new[] { c.r, c.g, c.b, c.a });
			Assert.NotEqual(c.r, ColorUtils.GetRandom(rng).r);
			var l = ColorUtils.Lerp(new Color(0, 0.25f, 0.5f, 1), new Color(1, 1, 0.75f, 0), new Vector4(0.5f, -1, 2, 0.25f));
			// Each t is clamped to 0..1 per channel: r halfway gives 0.5, g at -1 stays 0.25, b at
			// 2 reaches 0.75, and a quarter of the way from 1 to 0 gives an alpha of 0.75.
			Assert.Equal(new[] { 0.5f, 0.25f, 0.75f, 0.75f }, new[] { l.r, l.g, l.b, l.a });
		}

		[Fact]
		public void BundleVersionHistoryRunsInIdOrderAndEndsWithCurrent()
		{
			var h = new TrackedBundleVersion().history.Cast<TrackedBundleVersionInfo>().ToList();
			Assert.Equal(Enumerable.Range(0, h.Count), h.Select(x => x.id));
			Assert.Same(TrackedBundleVersion.Current, h.Last());
			Assert.Equal(h.Count, h.Select(x => x.version).Distinct().Count());
			// every declared version is in the history
			var declared = typeof(TrackedBundleVersion).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null)).OfType<TrackedBundleVersionInfo>();
			// Equality in id order also means the history holds nothing that isn't declared.
			Assert.Equal(declared.OrderBy(x => x.id), h);
		}
	}
}
