/*
 * Tests the notification manager alone: each test builds a fresh one whose clock reads the _now
 * field, so moving _now moves time for it, and results are read back through ActiveNotifications
 * and HasSeenNotification.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using ZenteNix.LocalNotifications;
using BT = ZenteNix.LocalNotifications.NotificationSettings.BlackoutTime;

namespace ZenteNix.Tests
{
	public class NotificationTests
	{
		DateTime _now = L(15, 12);
		readonly NotificationManager _m;

		public NotificationTests()
		{
			Host.Reset();
			_m = new GameObject("n").AddComponent<NotificationManager>();
			// Reads _now on each call, so later assignments in a test are what the manager sees.
			_m.TimeProvider = () => _now;
			AndroidJavaObject.Calls.Clear();
		}

		// Local time on 2030-01-<day>, as UTC: blackouts count local hours.
		static DateTime L(int day, int hour, int min = 0) => new DateTime(2030, 1, day, hour, min, 0, DateTimeKind.Local).ToUniversalTime();
		void Add(string name, DateTime t) => _m.ScheduleLocalNotification(name, name + " title", name + " text", t);
		string[] Names() => _m.ActiveNotifications.Select(x => x.ReferenceName).ToArray();
		DateTime Time(string name) => _m.ActiveNotifications.Single(x => x.ReferenceName == name).Time;

		[Fact]
		public void SchedulesClearsAndReportsSeenNotifications()
		{
			int dirtied = 0;
			_m.Dirtied += (s, e) => dirtied++;
			Add("a", _now.AddHours(1));
			Add("b", _now.AddHours(2));
			Add("b", _now.AddHours(3));
			Add("past", _now.AddMinutes(-1));
			Assert.Equal(new[] { "a", "b" }, Names());
			Assert.Equal(_now.AddHours(3), Time("b"));
			// A second b replaces the first instead of adding an entry, and the past one is
			// dropped without raising Dirtied, which leaves three.
			Assert.Equal(3, dirtied);
			Assert.False(_m.HasSeenNotification("a"));
			_now = _now.AddMinutes(90);
			// A notification is seen once its time has passed on that clock: a is due at 60
			// minutes, the clock is at 90, and b is due at 180.
			Assert.True(_m.HasSeenNotification("a"));
			Assert.False(_m.HasSeenNotification("b"));
			_m.ClearNotification("a");
			_m.ClearNotification("b");
			// Clearing the seen a leaves it listed, while clearing the unseen b removes it.
			Assert.Equal(new[] { "a" }, Names());
		}

		[Fact]
		public void BlackoutsShiftANotificationPastTheirEnd()
		{
			// 21:30 is in 20-23, then 23:30 in 23-01 (over midnight): it goes out at 01:30.
			_m.Initialize(null, new NotificationSettings { BlackoutTimes = new[] { new BT { StartHour = 20, EndHour = 23 }, new BT { StartHour = 23, EndHour = 1 } } });
			Add("in", L(15, 21, 30));
			Add("out", L(15, 13));
			Assert.Equal(L(16, 1, 30), Time("in"));
			Assert.Equal(L(15, 13), Time("out"));
		}

		[Fact]
		public void LimitsKeepTheNotificationsFirstInPriorities()
		{
			// The limits count UTC hours and days.
			_now = new DateTime(2030, 1, 15, 0, 0, 0, DateTimeKind.Utc);
			_m.Initialize(null, new NotificationSettings { MaximumPerHour = 1, MaximumPerDay = 2, Priorities = new[] { "a", "b", "c", "d" } });
			// Both fall in one UTC hour with a limit of one, so a, earlier in the priorities,
			// displaces c even though c came first.
			Add("c", _now.AddMinutes(70));
			Add("a", _now.AddMinutes(80));
			Assert.Equal(new[] { "a" }, Names());
			Add("d", _now.AddHours(3));
			// The day would hold three, and the limit of two keeps a and b and drops d.
			Add("b", _now.AddHours(5));
			Assert.Equal(new[] { "a", "b" }, Names());
			// Seen ones stay when a later one in their hour is over the limit.
			_now = _now.AddHours(5).AddMinutes(30);
			Add("c", _now.AddMinutes(10));
			Add("d", _now.AddMinutes(20));
			Assert.Equal(new[] { "c", "a", "b" }, Names());
		}

		[Fact]
		public void InitializeReadsAsJsonBackAndDropsDaysGoneBy()
		{
			_now = L(14, 12);
			Add("old", L(14, 13));
			Add("morning", L(15, 8));
			Add("a", L(15, 13));
			var json = MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(_m.AsJson));
			_now = L(15, 12);
			var m = new GameObject("n2").AddComponent<NotificationManager>();
			m.TimeProvider = () => _now;
			m.Initialize(json, new NotificationSettings());
			// A day on, old, which was due the day before, is dropped, while morning, past but on
			// this day, stays and counts as seen.
			Assert.Equal(new[] { "morning", "a" }, m.ActiveNotifications.Select(x => x.ReferenceName));
			var a = m.ActiveNotifications[1];
			Assert.Equal("a title|a text|" + L(15, 13), a.Title + "|" + a.Message + "|" + a.Time);
			Assert.True(m.HasSeenNotification("morning"));
		}

		[Fact]
		public void PauseRegistersPendingNotificationsAndWakingCancelsThem()
		{
			Host.SetField(_m, "_androidIconName", "icon");
			Host.SetField(_m, "_androidLaunchActivityClassName", "Main");
			_m.ScheduleLocalNotification("a", "Spïn €", "Now!", _now.AddHours(2));
			Add("seen", _now.AddMinutes(1));
			// Puts seen in the past, so only a is registered at the pause.
			_now = _now.AddSeconds(90.5);
			Host.Pause(true);
			const string P = "com.zentenix.notifications.LocalNotifications.";
			// Every string argument goes as Base64 of its big-endian UTF-16 bytes, and the
			// non-ASCII title tests that encoding.
			Func<string, string> b = s => Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(s));
			Assert.Equal(new[] { P + "scheduleLocalNotification(" + string.Join(", ", b("a"), b("Spïn €"), b("Now!"), b("icon"), b("Main"), "7110") + ")" }, AndroidJavaObject.Calls);
			AndroidJavaObject.Calls.Clear();
			Host.Pause(false);
			// Resuming cancels the registered ones and then clears shown ones, in that order.
			Assert.Equal(new[] { P + "cancelPendingLocalNotifications()", P + "clearLocalNotifications()" }, AndroidJavaObject.Calls);
		}
	}
}
