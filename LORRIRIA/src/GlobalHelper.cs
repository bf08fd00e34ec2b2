/*
 * Gathers static helpers for a WPF trading app: a PNG capture of the main window, DES string
 * encryption and decryption with a text key, unique-name generation, enum description lookup and a
 * colour brightness measure. The largest part, IsNextBar, sorts a tick time against the bar that
 * starts at lastBarStart and moves that start forward by ref when a new bar begins.
 * GetStartWeekDay aligns the first weekly bar, and PipSize2Precision turns a forex pip size into a
 * digit count. Callers of IsNextBar must keep lastBarStart between calls and begin with
 * DateTime.MinValue, so that the first call aligns the start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA
{
    public static class GlobalHelper
    {
        /// <summary>
        /// Forex daily bars open at 22:00 less the configured time zone's base UTC offset; with an
        /// offset of +8 hours the hour is 14, and with -5 hours the span is 27 hours, whose Hours
        /// part is 3.
        /// </summary>
        private static readonly TimeSpan _dailyBarStartTimeSpan = new TimeSpan(22, 0, 0);

        #region Screenshot
        static Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 螢幕截圖
        /// </summary>
        /// <returns></returns>
        public static PngBitmapEncoder CreateScreenshot()
        {
            try
            {
                var window = Core.GlobalCore.MainWindow;
                if (window != null)
                {
                    var image = new Image();
                    // The bitmap takes the window's actual size at 96 DPI, and the cast drops any
                    // fractional pixels.
                    var renderTargetBitmap = new RenderTargetBitmap((int)window.ActualWidth, 
                        (int)window.ActualHeight, 96d, 96d, 
                        System.Windows.Media.PixelFormats.Pbgra32);
                    renderTargetBitmap.Render(window);
                    image.Source = renderTargetBitmap;
                    var bitmapEncoder = new PngBitmapEncoder();
                    bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                    return bitmapEncoder;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and control falls through to null, so callers get null
                // both when there is no main window and when rendering throws.
                _logger.ErrorException(string.Empty, ex);
            }
            return null;
        }
        #endregion

        #region Encrypt
        //The key size is 8 byte
        public static string Encrypt(string key, string text)
        {
            // The key's ASCII bytes serve as both Key and IV, and DES needs 8 bytes, so the key
            // must be exactly 8 ASCII characters.
            var des = new DESCryptoServiceProvider
            {
                Key = ASCIIEncoding.ASCII.GetBytes(key),
                IV = ASCIIEncoding.ASCII.GetBytes(key)
            };
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cs))
                    {
                        // WriteLine appends a line break, which Decrypt's ReadLine later strips.
                        sw.WriteLine(text);
                        // Closing the writer closes the crypto stream and flushes the final padded
                        // block, so this must happen before ms.ToArray is read.
                        sw.Close();
                    }
                }
                byte[] encrypted = ms.ToArray();
                ms.Close();
                // The cipher bytes become a string through Encoding.Default, and Decrypt turns it
                // back with the same encoding.
                return Encoding.Default.GetString(encrypted);
            }
        }

        //The key size is 8 byte
        public static string Decrypt(string key, string text)
        {
            var des = new DESCryptoServiceProvider
            {
                Key = ASCIIEncoding.ASCII.GetBytes(key),
                IV = ASCIIEncoding.ASCII.GetBytes(key)
            };
            string plain = null;
            // Reverses Encrypt: the text goes back to bytes with Encoding.Default and is decrypted
            // with the same 8-byte key as Key and IV.
            using (var ms = new MemoryStream(Encoding.Default.GetBytes(text)))
            {
                using (var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var sr = new StreamReader(cs))
                    {
                        // Only the first line is read, so the line break added by Encrypt is
                        // dropped and plaintext holding its own line breaks comes back cut at the
                        // first one.
                        plain = sr.ReadLine();
                        sr.Close();
                    }
                    cs.Close();
                }
                ms.Close();
            }
            return plain;
        }
        #endregion

        /// <summary>
        /// 用於生成一個獨特的名字
        /// </summary>
        /// <param name="prefix">名字前置</param>
        /// <param name="reservedNames">獨特名字列表</param>
        /// <param name="separator">分隔符號</param>
        /// <returns>一個獨特的名字</returns>
        public static string GenerateSequentialName(string prefix, List<string> reservedNames, string separator = " ")
        {
            var providedName = prefix;
            var seqNum = 1;

            // Appends an increasing number until the name is not taken; with prefix "Chart" and
            // reserved names "Chart" and "Chart 1" it tries "Chart 1", then returns "Chart 2".
            while (reservedNames.Any(s => (s == providedName)))
            {
                providedName = prefix + separator + seqNum;
                seqNum++;
            }

            return providedName;
        }

        public static string GetEnumDescription(Enum value)
        {
            // Finds the enum field named by the value's text and returns the text of its first
            // DescriptionAttribute, or that name when the field has none.
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }

        public static double Brightness(this Color color)
        {
            // Colours with alpha below 130 always count as fully bright (255); otherwise RGB is
            // weighted into a 0–255 luminance, so opaque pure red gives about 54.2.
            return color.A < 130 ? 255 : 0.2126 * (double)color.R + 0.7152 * (double)color.G + 0.0722 * (double)color.B;
        }
        #region VB
        /// <summary>
        /// Returns Previous for a time before the current bar, Current while it lies inside the
        /// bar, and Next once the interval has passed, updating lastBarStart only in the Next case;
        /// unknown periodicities give Unknown.
        /// </summary>
        public static BarState IsNextBar(DateTime time, EPeriodicity periodicity, int interval, ref DateTime lastBarStart, bool isForex)
        {
            switch (periodicity)
            {
                case EPeriodicity.Minute:

                    if (time < lastBarStart)
                        return BarState.Previous;

                    // While lastBarStart is still DateTime.MinValue the gap is always at least one
                    // interval, so the first call always returns Next.
                    if (time - lastBarStart >= new TimeSpan(0, interval, 0))
                    {
                        if (lastBarStart == DateTime.MinValue)
                        {
                            // The first bar aligns to a multiple of the interval within the hour;
                            // with a 5-minute interval, 10:07 starts a bar at 10:05.
                            lastBarStart = new DateTime(time.Year, time.Month, time.Day, time.Hour, (time.Minute / interval) * interval, 0);   //即為若為3分鐘bar，則當是2時，2分-5分視為一組
                        }
                        else
                        {
                            // The loop steps past the time and then one interval back, giving the
                            // last boundary not after it; from 10:00 with interval 5 and a time of
                            // 10:12 it reaches 10:15 and settles at 10:10.
                            do
                            {
                                lastBarStart = lastBarStart.AddMinutes(interval);
                            } while (time >= lastBarStart);
                            lastBarStart = lastBarStart.AddMinutes(-interval);
                        }

                        return BarState.Next;
                    }
                    else
                    {
                        return BarState.Current;
                    }

                case EPeriodicity.Hour:

                    if (time < lastBarStart)
                        return BarState.Previous;

                    if (time - lastBarStart >= new TimeSpan(interval, 0, 0))
                    {
                        if (lastBarStart == DateTime.MinValue)
                        {
                            // The hours within the day align the same way; with a 4-hour interval,
                            // 13:30 starts a bar at 12:00.
                            lastBarStart = new DateTime(time.Year, time.Month, time.Day, (time.Hour / interval) * interval, 0, 0);
                        }
                        else
                        {
                            do
                            {
                                lastBarStart = lastBarStart.AddHours(interval);
                            } while (time >= lastBarStart);
                            lastBarStart = lastBarStart.AddHours(-interval);
                        }

                        return BarState.Next;
                    }
                    else
                    {
                        return BarState.Current;
                    }

                case EPeriodicity.Day:
                    {                                              //whether next day
                        // Only calendar days are compared, so an earlier time on the same day
                        // still counts as the current bar.
                        if (time.Year < lastBarStart.Year || (time.Year == lastBarStart.Year && time.DayOfYear < lastBarStart.DayOfYear))
                            return BarState.Previous;

                        if (lastBarStart.AddDays(interval) <= time)
                        {
                            if (lastBarStart == DateTime.MinValue)
                            {
                                if (isForex)
                                {
                                    var forexUtcHour = _dailyBarStartTimeSpan - Core.GlobalCore.TimeZone.BaseUtcOffset;
                                    // The first daily bar aligns within the month; with interval
                                    // 3, day 8 gives (7 / 3) * 3 + 1 = 7.
                                    lastBarStart = new DateTime(time.Year, time.Month, (time.Day - 1) / interval * interval + 1, forexUtcHour.Hours, 0, 0);
                                }
                                else
                                    lastBarStart = new DateTime(time.Year, time.Month, (time.Day - 1) / interval * interval + 1, 0, 0, 0);
                            }
                            else
                            {
                                if (isForex)
                                {
                                    var forexUtcHour = _dailyBarStartTimeSpan - Core.GlobalCore.TimeZone.BaseUtcOffset;
                                    // Later daily bars start on the tick's own date rather than
                                    // stepping from the previous start by the interval.
                                    lastBarStart = new DateTime(time.Year, time.Month, time.Day, forexUtcHour.Hours, 0, 0);
                                }
                                else
                                    lastBarStart = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);

                            }

                            return BarState.Next;
                        }
                        else
                        {
                            return BarState.Current;
                        }
                    }
                case EPeriodicity.Week:
                    {
                        if (time.Year < lastBarStart.Year || (time.Year == lastBarStart.Year && time.DayOfYear < lastBarStart.DayOfYear))
                            return BarState.Previous;

                        // The day gap uses the length of lastBarStart's year, and a gap of at
                        // least 7 × interval days opens a new bar.
                        if (((time.Year - lastBarStart.Year) * (DateTime.IsLeapYear(lastBarStart.Year) ? 366 : 365) + (time.DayOfYear - lastBarStart.DayOfYear)) >= (7 * interval))
                        {
                            if (lastBarStart == DateTime.MinValue)
                            {
                                // The first weekly bar starts at midnight on the Monday of the
                                // tick's week.
                                lastBarStart = GetStartWeekDay(new DateTime(time.Year, time.Month, time.Day, 0, 0, 0));
                            }
                            else
                            {
                                do
                                {
                                    lastBarStart = lastBarStart.AddDays(7 * interval);
                                } while ((time.Year > lastBarStart.Year) || (time.Year == lastBarStart.Year && time.DayOfYear >= lastBarStart.DayOfYear));
                                lastBarStart = lastBarStart.AddDays(-7 * interval);
                            }

                            return BarState.Next;
                        }
                        else
                        {
                            return BarState.Current;
                        }
                    }
                case EPeriodicity.Month:

                    if (time < lastBarStart)
                        return BarState.Previous;

                    if (time >= lastBarStart.AddMonths(interval))
                    {
                        if (lastBarStart == DateTime.MinValue)
                        {
                            // The first bar aligns to the interval within the year; with interval
                            // 3, August gives (7 / 3) * 3 = 6, so the bar starts on 1 July.
                            var multiple = ((time.Month - 1) / interval) * interval;
                            lastBarStart = new DateTime(time.Year, 1, 1).AddMonths(multiple);
                        }
                        else
                        {
                            do
                            {
                                lastBarStart = lastBarStart.AddMonths(interval);
                            } while (time >= lastBarStart);
                            lastBarStart = lastBarStart.AddMonths(-interval);
                        }

                        return BarState.Next;
                    }
                    else
                    {
                        return BarState.Current;
                    }

                case EPeriodicity.Year:
                    if (time < lastBarStart)
                        return BarState.Previous;

                    if (time >= lastBarStart.AddYears(interval))
                    {
                        if (lastBarStart == DateTime.MinValue)
                        {
                            // The first yearly bar always starts on 1 January of the tick's year,
                            // whatever the interval.
                            lastBarStart = new DateTime(time.Year, 1, 1);
                        }
                        else
                        {
                            do
                            {
                                lastBarStart = lastBarStart.AddYears(interval);
                            } while (time >= lastBarStart);
                            lastBarStart = lastBarStart.AddYears(-interval);
                        }

                        return BarState.Next;
                    }
                    else
                    {

                        return BarState.Current;
                    }

                default:
                    return BarState.Unknown;

            }
        }

        public static DateTime GetStartWeekDay(DateTime dateTime)
        {
            // Weeks start on Monday, so Sunday goes back six days; the time of day is kept.
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return dateTime;
                case DayOfWeek.Tuesday:
                    return dateTime.AddDays(-1);
                case DayOfWeek.Wednesday:
                    return dateTime.AddDays(-2);
                case DayOfWeek.Thursday:
                    return dateTime.AddDays(-3);
                case DayOfWeek.Friday:
                    return dateTime.AddDays(-4);
                case DayOfWeek.Saturday:
                    return dateTime.AddDays(-5);
                case DayOfWeek.Sunday:
                    return dateTime.AddDays(-6);
            }
            return dateTime;
        }
        #endregion

        #region 外匯的PipSize轉換為Precision（小數精準度）
        //PipSize ex: 0.0001(4位)、0.01(2位)等 => 直接進行Absolute(Log10())獲取其正數位數
        public static int PipSize2Precision(double pipSize)
        {
            // The absolute base-10 logarithm, truncated, plus one: a pip size of 0.01 gives 2 + 1
            // = 3, and 0.005 (log about -2.3) also gives 3.
            return (int)Math.Abs(Math.Log10(pipSize)) + 1;
        }
        #endregion
    }
}
