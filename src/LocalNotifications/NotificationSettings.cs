/*
 * Holds the limits for local notifications: blackout hour windows, priority names, and caps per
 * day and per hour. Unity stores the fields itself, and the list properties copy their input into
 * arrays. BlackoutTime is built from a JSON dictionary. It tests whether a moment falls inside its
 * local-hour window and moves such a moment to the window's end hour.
 */
namespace ZenteNix.LocalNotifications {
  using UnityEngine;
  using System.Linq;
  using System.Collections.Generic;

  [System.Serializable]
  public class NotificationSettings {
    private static readonly int HOURS_PER_DAY = 24;

    [SerializeField] private BlackoutTime[] _blackoutTimes;
    [SerializeField] private string[] _priorities;

    /// <summary>
    /// Both caps start at -1 unless they are set.
    /// </summary>
    [SerializeField] private int _maximumPerDay = -1;
    [SerializeField] private int _maximumPerHour = -1;

    public NotificationSettings() {}

    public IList<BlackoutTime> BlackoutTimes {
      get { return _blackoutTimes; }
      // The list is copied into an array, and a null value throws ArgumentNullException. The
      // getter returns that fixed-size array, so calling Add on it throws NotSupportedException.
      set { _blackoutTimes = value.ToArray(); }
    }

    public int MaximumPerDay {
      get { return _maximumPerDay; }
      set { _maximumPerDay = value; }
    }

    public int MaximumPerHour {
      get { return _maximumPerHour; }
      set { _maximumPerHour = value; }
    }

    public IList<string> Priorities {
      get { return _priorities; }
      set { _priorities = value.ToArray(); }
    }

    [System.Serializable]
    public class BlackoutTime {
      [SerializeField] private int _startHour;
      [SerializeField] private int _endHour;

      public BlackoutTime() {}

      public int StartHour { //inclusive
        get { return _startHour; }
        set { _startHour = value; }
      }

      public int EndHour {  //exclusive
        get { return _endHour; }
        set { _endHour = value; }
      }

      public static BlackoutTime FromJson(System.Object json) {
        BlackoutTime bt = null;
        var d = json as Dictionary<string, System.Object>;
        if(d != null) {
          bt = new BlackoutTime();
          // Both keys are required, and their values must be boxed longs as parsed JSON integers
          // arrive; a boxed int throws InvalidCastException.
          bt._startHour = (int)((long)d["start-hour"]);
          bt._endHour = (int)((long)d["end-hour"]);
        }
        return bt;
      }

      public bool IsWithin(System.DateTime dt) {
        // ToLocalTime treats a DateTime of Unspecified kind as UTC before converting it.
        System.DateTime localDt = dt.ToLocalTime();
        // Equal hours mean an empty window, so no moment is within it.
        if(_startHour == _endHour) {
          return false;
        }
        else if(_endHour >= _startHour) {
          return (localDt.Hour >= _startHour && localDt.Hour < _endHour);
        }
        else { // ex: start 23:30, end 03:30
          // With start 22 and end 3, hours 23 and 2 are within the window, while hour 3 is not.
          return (localDt.Hour >= _startHour || localDt.Hour < _endHour);
        }
      }

      public System.DateTime ShiftOutside(System.DateTime dt) {
        if(!IsWithin(dt)) {
          return dt;
        }

        // assumes time locked in once per day
        System.DateTime localDt = dt.ToLocalTime();
        // In a wrapping window such as 22 to 3, local 23:40 gets 24-23+3=4 hours and lands at
        // 03:40, and 02:10 gets 1 hour and lands at 03:10. In a non-wrapping window the hour is
        // always below the end.
        int hoursToAdd = (localDt.Hour > _endHour) ? NotificationSettings.HOURS_PER_DAY - localDt.Hour + _endHour : _endHour - localDt.Hour;
        // The hours are added to the original value, so its Kind is unchanged.
        return dt.AddHours(hoursToAdd);
      }
    }
  }
}
