/// <summary>
/// Keeps a game calendar as a single integer day stamp, with 360-day years, twelve 30-day months
/// and 6-day weeks, so each month has five weeks. MakeTime turns a year, month and day into a stamp
/// and GetDate splits one back into its parts, which the Get, Is and Format methods then read. The
/// current stamp is held between a start and a final stamp. Every setter that changes it, and
/// AddDays, calls into the static game's caravan and Property.ClampAll, so game must be assigned
/// before the date moves. Many methods treat a stamp argument of 0 as "use the current stamp".
/// </summary>
public class Calendar {
    /// <summary>
    /// 360 * 1000 = 360000; the maximum below is 360 * 1500 = 540000.
    /// </summary>
    public static int globalMinDaystamp = MakeTime(1000, 1, 1);
    public static int globalMaxDaystamp = (MakeTime(1500, 1, 1));
    public static Game game;

    private int startdaystamp;
    private int finaldaystamp;
    private int daystamp;

    public Calendar() {
        Initialize();
    }
    /// <summary>
    /// The current stamp starts at 0 and LimitDayStamp raises it to the start stamp. So a new
    /// calendar stands on 1097-02-11, and the final stamp is 7200 days (20 years) later,
    /// 1117-02-11.
    /// </summary>
    public void Initialize() {
        this.daystamp = 0;
        this.startdaystamp = Calendar.MakeTime(1097, 2, 11);
        this.finaldaystamp = startdaystamp + 7200;
        LimitDayStamp();
    }

    public void SetStartDayStamp(int _daystamp) {
        this.startdaystamp = _daystamp;
        LimitDayStamp();
    }

    public void SetFinalDayStamp(int _daystamp) {
        this.finaldaystamp = _daystamp;
        LimitDayStamp();
    }

    /// <summary>
    /// Months and days are 1-based, so 1097-02-11 gives 360 * 1097 + 30 + 10 = 394960.
    /// </summary>
    private static int MakeTime(int year, int month = 1, int dayofmonth = 1) {
        return 360 * year + 30 * (month - 1) + (dayofmonth - 1);
    }

    /// <summary>
    /// Worked example for 394960: year 1097, dayofyear 40, month 1 + 40 / 30 = 2, dayofmonth 1 + 40
    /// % 30 = 11, week 1 + 10 / 6 = 2, dayofweek 1 + 10 % 6 = 5. Passing 0 reads the current stamp,
    /// so stamp 0 itself can never be decoded here.
    /// </summary>
    private void GetDate(out int year, out int month, out int dayofmonth, out int week, out int dayofweek, out int dayofyear, int _daystamp = 0) {

        int ds = _daystamp == 0 ? daystamp : _daystamp;
        year = ds / 360;
        dayofyear = (ds - year * 360);
        month = 1 + dayofyear / 30;
        dayofmonth = 1 + dayofyear % 30;
        week = 1 + (dayofmonth - 1) / 6;
        dayofweek = 1 + (dayofmonth - 1) % 6;
    }

    public int GetStartDayStamp() {
        return startdaystamp;
    }
    public int GetFinalDayStamp() {
        return finaldaystamp;
    }

    public int GetStartYear() { return GetYear(startdaystamp); }
    public int GetFinalYear() { return GetYear(finaldaystamp); }
    public int GetDayStamp() { return daystamp; }

    /// <summary>
    /// Day counts are 1-based: count 1 maps to the start stamp. Counts below 1 are raised to the
    /// start, with no upper limit.
    /// </summary>
    public int GetDayStamp(int dayCount) {
        int ds = startdaystamp + dayCount - 1;
        if (ds < startdaystamp) ds = startdaystamp;
        return ds;
    }

    /// <summary>
    /// Returns LimitDayStamp's result, so it reports false when the new stamp lay outside the
    /// range. A stamp below the start has already been moved up to the start by then. The UI and
    /// property refresh run only when the stored stamp actually changed.
    /// </summary>
    public bool SetDayStamp(int ds) {
        int oldvalue = daystamp;
        this.daystamp = ds;
        bool result = LimitDayStamp();
        if (daystamp != oldvalue) {

            game.caravan.InvalidateUI();
            Property.ClampAll();

        }
        return result;
    }

    /// <summary>
    /// Unlike SetDayStamp, an out-of-range or unparsable date is rejected and the current stamp is
    /// left as it was. A failed parse gives 0, which lies below the default start.
    /// </summary>
    public bool SetDate(string date) {
        int oldvalue = daystamp;
        int ds = ParseDate(date);
        if (!IsValidDayStamp(ds)) return false;
        daystamp = ds;

        if (daystamp != oldvalue) {
            game.caravan.InvalidateUI();
            Property.ClampAll();
        }
        return true;
    }

    /// <summary>
    /// Inverse of GetDayStamp(int): the start stamp itself is day 1, and a stamp before the start
    /// gives 0 or a negative count.
    /// </summary>
    public int GetDayCount(int _daystamp = 0, int _startdaystamp = 0) {

        int ds = _daystamp == 0 ? daystamp : _daystamp;
        int sds = _startdaystamp == 0 ? startdaystamp : _startdaystamp;

        return 1 + ds - sds;
    }

    /// <summary>
    /// With clamp set, only the lower end is enforced, so a count past the final stamp is stored as
    /// is. Without clamp, any count outside start..final returns false and leaves the stamp
    /// untouched.
    /// </summary>
    public bool SetDayCount(int dc, bool clamp = true) {

        int oldvalue = daystamp;

        int ds = startdaystamp + dc - 1;

        if (clamp) {
            if (ds < startdaystamp) ds = startdaystamp;
        } else {
            if (!IsValidDayStamp(ds)) return false;
        }



        daystamp = ds;
        if (daystamp != oldvalue) {

            game.caravan.InvalidateUI();
            Property.ClampAll();
        }

        return true;
    }
    public string GetMonthName(int _month = -1) {
        // -1 selects the current month. Any other value is cast straight to MonthName, so 1 to 12
        // are expected.
        MonthName month = (MonthName)(_month == -1 ? GetMonth(0) : _month);
        return month.ToString();
    }
    public string GetWeekName(int week) {
        WeekName n = (WeekName)week;
        return n.ToString();
    }
    public string GetDayName(int _dayofweek = -1) {
        DayName dow = (DayName)(_dayofweek == -1 ? GetDayOfWeek(0) : _dayofweek);
        return dow.ToString();
    }
    /// <summary>
    /// Accepts "year", "year.month" or "year.month.day", and the month may be a number or a
    /// MonthName name. Missing parts default to month 1 and day 1. On any bad input it returns 0,
    /// e.g. "1097.2.11" gives 394960 while "1097.2.31" gives 0.
    /// </summary>
    public static int ParseDate(string date, char separator = '.') {
        string date1 = date.Trim();
        if (date1.Length == 0) return 0;

        string[] a = date1.Split(separator, System.StringSplitOptions.None);
        if (a.Length < 1 || a.Length > 3) return 0;


        int y = 0;
        int m = 1;
        int d = 1;

        // A failed int.TryParse sets its out value to 0, so a non-numeric year or day fails the
        // range check below.
        if (a.Length >= 1) int.TryParse(a[0], out y);

        if (a.Length >= 2) {
            if (!int.TryParse(a[1], out m)) m = (int)String.ParseEnum<MonthName>(a[1], MonthName.Unknown);
        }

        if (a.Length >= 3) int.TryParse(a[2], out d);

        if ((y > 0) && (m >= 1 && m <= 12) && (d >= 1 && d <= 30)) return MakeTime(y, m, d);
        return 0;
    }

    /// <summary>
    /// Unknown format characters are copied unchanged, so "d.m.y" on the start date gives
    /// "11.02.1097" and the default "ymd" gives "10970211".
    /// </summary>
    public string FormatDate(string format = "ymd", int _daystamp = 0) {

        //у число
        //m число, с ведущим 0
        //n число
        //M прописью
        //d число, с ведущим 0
        //j число
        //l прописью
        //N число
        //W прописью
        //w число
        //z число с начала года, начиная с нуля

        int Year, Month, DayOfMonth, Week, DayOfWeek, DayOfYear;
        GetDate(out Year, out Month, out DayOfMonth, out Week, out DayOfWeek, out DayOfYear, _daystamp);

        string sYear = Year.ToString();
        string sMonth = Month.ToString();
        // Month and day never exceed two digits (12 and 30), so a single leading "0" is enough for
        // padding.
        string sMonth2 = sMonth.Length == 2 ? sMonth : "0" + sMonth;
        string sMonthName = GetMonthName(Month);

        string sDayOfMonth = DayOfMonth.ToString();
        string sDayOfMonth2 = sDayOfMonth.Length == 2 ? sDayOfMonth : "0" + sDayOfMonth;

        string sWeek = Week.ToString();
        string sWeekName = GetWeekName(Week);

        string sDayOfWeek = DayOfWeek.ToString();
        string sDayName = GetDayName(DayOfWeek);
        string sDayOfYear = DayOfYear.ToString();
        string result = "";

        foreach (char c in format) {
            switch (c) {
                case 'y':
                    result = result + sYear;
                    break;
                case 'n':
                    result = result + sMonth;
                    break;
                case 'm':
                    result = result + sMonth2;
                    break;
                case 'd':
                    result = result + sDayOfMonth2;
                    break;
                case 'M':
                    result = result + sMonthName;
                    break;
                case 'j':
                    result = result + sDayOfMonth;
                    break;
                case 'l':
                    result = result + sDayName;
                    break;
                case 'N':
                    result = result + sDayOfWeek;
                    break;
                case 'z':
                    result = result + sDayOfYear;
                    break;
                case 'w':
                    result = result + sWeek;
                    break;
                case 'W':
                    result = result + sWeekName;
                    break;
                default:
                    result = result + c;
                    break;
            }
        }
        return result;
    }
    /// -------По дате---------------

    public int GetYear(int _daystamp = 0) {

        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return year;
    }
    public int GetMonth(int _daystamp = 0) {

        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return month;
    }
    public int GetDayOfMonth(int _daystamp = 0) {

        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return dayofmonth;
    }
    public int GetWeek(int _daystamp = 0) {
        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return week;
    }
    public int GetDayOfWeek(int _daystamp = 0) {
        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return dayofweek;
    }
    public int GetDayOfYear(int _daystamp = 0) {
        int year, month, dayofmonth, week, dayofweek, dayofyear;
        GetDate(out year, out month, out dayofmonth, out week, out dayofweek, out dayofyear, _daystamp);
        return dayofyear;
    }

    /// <summary>
    /// A max of 0 means an exact match on the min value; otherwise the range is inclusive. The enum
    /// overloads below forward their values cast to int.
    /// </summary>
    public bool IsYear(int minyear, int maxyear = 0, int _daystamp = 0) {

        int year = GetYear(_daystamp);
        if (maxyear == 0) return (year == minyear);
        return ((year >= minyear) && (year <= maxyear));
    }
    public bool IsMonth(int minmonth, int maxmonth = 0, int _daystamp = 0) {
        int month = GetMonth(_daystamp);
        if (maxmonth == 0) return (month == minmonth);
        return ((month >= minmonth) && (month <= maxmonth));
    }
    public bool IsMonth(MonthName minmonth, MonthName maxmonth = MonthName.Unknown, int _daystamp = 0) {
        return IsMonth((int)minmonth, (int)maxmonth, _daystamp);
    }
    public bool IsWeek(int minweek, int maxweek = 0, int _daystamp = 0) {
        int week = GetWeek(_daystamp);
        if (maxweek == 0) return (week == minweek);
        return ((week >= minweek) && (week <= maxweek));
    }

    public bool IsWeek(WeekName minweek, WeekName maxweek = WeekName.Unknown, int _daystamp = 0) {
        return IsWeek((int)minweek, (int)maxweek, _daystamp);
    }

    public bool IsDayOfWeek(int mindow, int maxdow = 0, int _daystamp = 0) {
        int dw = GetDayOfWeek(_daystamp);
        if (maxdow == 0) return (dw == mindow);
        return ((dw >= mindow) && (dw <= maxdow));
    }
    public bool IsDayOfWeek(DayName mindow, DayName maxdow = DayName.Unknown, int _daystamp = 0) {
        return IsDayOfWeek((int)mindow, (int)maxdow, _daystamp);
    }

    public bool NextDay() {
        return AddDays(1);
    }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    private bool IsValidDayStamp(int ds) {
        if (ds < startdaystamp) return false;
        if (ds > finaldaystamp) return false;
        return true;
    }

    /// <summary>
    /// Returns true only when the stamp is already within start..final. A stamp below the start is
    /// raised to the start. One above the final stamp is left unchanged, and only false is
    /// returned, so callers can detect that the end has been passed.
    /// </summary>
    private bool LimitDayStamp() {
        bool result = false;
        if (daystamp> finaldaystamp) {
            result = true;
        } else if (daystamp < startdaystamp) {  ///старт во многих случаях должен быть задан, и потому  - отдельно
            daystamp = startdaystamp;
            result = true;
        }

        return !result;
    }

    /// <summary>
    /// Fills the "NewDate" game-log template with the current year, month name, day of month and
    /// day name.
    /// </summary>
    public string FormatLogDate() {
        string newsrow_newdate = TextTemplate.GetText(TextTemplateType.GameLog, "NewDate", true);
        String.Replace(ref newsrow_newdate, "%Year%", GetYear(0));
        String.Replace(ref newsrow_newdate, "%MonthName%", GetMonthName());
        String.Replace(ref newsrow_newdate, "%DayOfMonth%", GetDayOfMonth(0));
        String.Replace(ref newsrow_newdate, "%DayName%", GetDayName());
        return newsrow_newdate;
    }

    public bool AddDays(int days) {
        //есть несколько операций, после которых должны очищаться все свойства(кэшироваться)
        //но суточные ремонты так обрабатывать нельзя, поэтому AddDays
        if (days == 0) return true;

        // The refresh runs before the stamp moves and for any nonzero step, even when the result
        // is later found out of range.
        game.caravan.InvalidateUI();
        Property.ClampAll();

        daystamp += days;
        // The achievement check receives the 1-based day count of the new stamp.
        if (Game.IsVanilla()) game.caravan.CurseAchievementCheck(GetDayCount(0, 0));

        if (Game.IsVanilla()) {
            foreach (Passenger p in game.caravan.passengerHolder.GetPassengers()) {
                int t = p.GetPickDayStamp();
                // A pick stamp of 0 is skipped, and only passengers picked more than 365 stamp
                // days before the new current day unlock the achievement.
                if ((t > 0) && (t + 365 < GetDayStamp()))
                    Achievement.Unlock("Vanilla_PassengerKeptForLong");
            }
        }

        // The news update runs before LimitDayStamp, so it sees the stamp before any adjustment to
        // the start.
        game.caravan.newsHolder.Update(false);

        // As with SetDayStamp, false means the new stamp lies outside the range, for example once
        // the final stamp has been passed.
        bool result = LimitDayStamp();

        GameLogUI.DeleteOutdatedRows();
        game.caravan.OutpostMechanics();

        return result;
    }
}
