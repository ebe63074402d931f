/*
 * Declares a typed key/value settings store. Each supported type has a getter, which is given the
 * value to use when the key is absent, and a matching writer that reports a bool. Remove and
 * Contains work on the key alone, whatever type was written under it.
 */
using System;

namespace GUI.Services.Settings.Abstractions
{
    /// <summary>
    /// The application's key/value settings store, implemented by each platform and registered with
    /// DependencyService.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Nine getter types are declared, and each one has a writer overload below.
        /// </summary>
        decimal GetValueOrDefault(string key, decimal defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        float GetValueOrDefault(string key, float defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        /// <summary>
        /// Writers return a success flag, and the macOS store returns true for every write.
        /// </summary>
        bool AddOrUpdateValue(string key, decimal value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, float value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool AddOrUpdateValue(string key, Guid value);
        bool AddOrUpdateValue(string key, double value);
        void Remove(string key);
        bool Contains(string key);
    }
}
