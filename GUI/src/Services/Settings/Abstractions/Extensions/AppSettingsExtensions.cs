/*
 * Wraps IAppSettings reads, writes, removals and lookups so that the key defaults to the calling
 * member's name and no exception reaches the caller. Called inside a property named Volume,
 * settings.GetValueOrDefault(5) reads the key "Volume", so renaming that property changes which
 * stored value it sees. Passing key explicitly overrides the caller's name. Each GetValueOrDefault
 * overload returns the supplied default when the keyed read throws, and each AddOrUpdateValue
 * overload returns false when the keyed write throws.
 */
using System;
using System.Runtime.CompilerServices;

namespace GUI.Services.Settings.Abstractions.Extensions
{
    public static class AppSettingsExtensions
    {
        /// <summary>
        /// Without an explicit default, a failed decimal read returns 0.
        /// </summary>
        public static decimal GetValueOrDefault(this IAppSettings settings, decimal defaultValue = default(decimal), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Without an explicit default, a failed read returns false, which is the same result as a
        /// stored false.
        /// </summary>
        public static bool GetValueOrDefault(this IAppSettings settings, bool defaultValue = default(bool), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// A failed read returns defaultValue, which is 0 unless one is given.
        /// </summary>
        public static long GetValueOrDefault(this IAppSettings settings, long defaultValue = default(long), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// default(string) is null, so a failed read with no default returns null.
        /// </summary>
        public static string GetValueOrDefault(this IAppSettings settings, string defaultValue = default(string), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// A failed read returns defaultValue, which is 0 unless one is given.
        /// </summary>
        public static int GetValueOrDefault(this IAppSettings settings, int defaultValue = default(int), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// A failed float read returns defaultValue, which is 0f unless one is given.
        /// </summary>
        public static float GetValueOrDefault(this IAppSettings settings, float defaultValue = default(float), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// default(DateTime) is DateTime.MinValue, so a failed read with no default returns
        /// MinValue rather than the current time.
        /// </summary>
        public static DateTime GetValueOrDefault(this IAppSettings settings, DateTime defaultValue = default(DateTime), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Without an explicit default, a failed read returns Guid.Empty.
        /// </summary>
        public static Guid GetValueOrDefault(this IAppSettings settings, Guid defaultValue = default(Guid), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// A failed double read returns defaultValue, which is 0.0 unless one is given.
        /// </summary>
        public static double GetValueOrDefault(this IAppSettings settings, double defaultValue = default(double), [CallerMemberName] string key = null)
        {
            try
            {
                return settings.GetValueOrDefault(key, defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Returns what the settings' keyed write reports, or false if it throws. A false result
        /// alone cannot tell a failed write apart from a write the store declined.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, decimal value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The key comes from the caller's name unless it is passed explicitly, as in every
        /// overload here.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, bool value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool AddOrUpdateValue(this IAppSettings settings, long value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// A null string value is passed on to the settings as it is.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, string value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool AddOrUpdateValue(this IAppSettings settings, int value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static bool AddOrUpdateValue(this IAppSettings settings, float value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false if the keyed DateTime write throws; otherwise returns the settings' own
        /// result.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, DateTime value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false if the keyed Guid write throws; otherwise returns the settings' own
        /// result.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, Guid value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns false if the keyed double write throws; otherwise returns the settings' own
        /// result.
        /// </summary>
        public static bool AddOrUpdateValue(this IAppSettings settings, double value, [CallerMemberName] string key = null)
        {
            try
            {
                return settings.AddOrUpdateValue(key, value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the key named after the caller. Exceptions are swallowed, so the caller is not
        /// told whether the removal succeeded.
        /// </summary>
        public static void Remove(this IAppSettings settings, [CallerMemberName] string key = null)
        {
            try
            {
                settings.Remove(key);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Looks up the key named after the caller, with any exception swallowed.
        /// </summary>
        public static void Contains(this IAppSettings settings, string fileName, [CallerMemberName] string key = null)
        {
            try
            {
                settings.Contains(key);
            }
            catch (Exception) { }
        }
    }
}
