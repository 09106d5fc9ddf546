/*
 * Wraps a single PlayerPrefs key as a typed setting with an in-memory cached value. The base
 * constructor loads the stored value when the key exists and otherwise writes the default. Set
 * updates the cache and the stored value together, while the implicit conversion and ToString read
 * only the cache. Each subclass supplies the conversion between its type and an int, float or
 * string pref.
 */
using System;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Adds default save/load functionality for game settings
    /// </summary>
    public abstract class GameSetting<T>
    {
        protected string _key;
        protected T _defaultValue;
        
        /// <summary>
        /// Read by the implicit operator and ToString. Only the constructor and Set change it, so a
        /// value written to the same key directly through PlayerPrefs is not seen.
        /// </summary>
        private T _cachedValue;

        protected abstract void SetPlayerPref(T newValue);
        protected abstract T GetPlayerPref();

        /// <summary>
        /// Calls the overridden GetPlayerPref or SetPlayerPref before any subclass constructor body
        /// runs. Overrides may therefore rely only on _key and _defaultValue, which are assigned
        /// first.
        /// </summary>
        public GameSetting(string key, T defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
            
            if (PlayerPrefs.HasKey(_key))
            {
                _cachedValue = GetPlayerPref();
            }
            else
            {
                _cachedValue = _defaultValue;
                Set(_cachedValue);
            }
        }

        public void Reset()
        {
            Set(_defaultValue);
        }

        public void Set(T newValue)
        {
            _cachedValue = newValue;
            SetPlayerPref(newValue);
        }

        public override string ToString()
        {
            return _cachedValue.ToString();
        }

        public T defaultValue
        {
            get { return _defaultValue; }
        }

        // Implicit type casting for ease of access
        public static implicit operator T(GameSetting<T> setting)
        {
            return setting._cachedValue;
        }
    }

    public class GameSettingBool : GameSetting<bool>
    {
        public GameSettingBool(string key, bool defaultValue)
            : base(key, defaultValue)
        {
        }

        protected override void SetPlayerPref(bool newValue)
        {
            PlayerPrefs.SetInt(_key, newValue ? 1 : 0);
        }

        protected override bool GetPlayerPref()
        {
            // Any nonzero int reads as true, so a key holding 2 still loads as true.
            return PlayerPrefs.GetInt(_key) != 0;
        }
    }

    public class GameSettingInt : GameSetting<int>
    {
        public GameSettingInt(string key, int defaultValue)
            : base(key, defaultValue)
        {
        }

        protected override void SetPlayerPref(int newValue)
        {
            PlayerPrefs.SetInt(_key, newValue);
        }

        protected override int GetPlayerPref()
        {
            return PlayerPrefs.GetInt(_key);
        }
    }

    public class GameSettingFloat : GameSetting<float>
    {
        public GameSettingFloat(string key, float defaultValue)
            : base(key, defaultValue)
        {
        }

        protected override void SetPlayerPref(float newValue)
        {
            PlayerPrefs.SetFloat(_key, newValue);
        }

        protected override float GetPlayerPref()
        {
            return PlayerPrefs.GetFloat(_key);
        }
    }

    public class GameSettingString : GameSetting<string>
    {
        public GameSettingString(string key, string defaultValue)
            : base(key, defaultValue)
        {
        }

        protected override void SetPlayerPref(string newValue)
        {
            PlayerPrefs.SetString(_key, newValue);
        }

        protected override string GetPlayerPref()
        {
            return PlayerPrefs.GetString(_key);
        }
    }

    public class GameSettingEnum<E> : GameSetting<E> where E: struct, System.IConvertible
    {
        public GameSettingEnum(string key, E defaultValue)
            : base(key, defaultValue)
        {
        }

        /// <summary>
        /// Stores the enum as its position in Enum.GetValues order, not as its numeric value. For
        /// enum { Low = 10, High = 20 }, High is saved as 1.
        /// </summary>
        protected override void SetPlayerPref(E newValue)
        {
            int newValueInt = EnumToInt(newValue);
            PlayerPrefs.SetInt(_key, newValueInt);
        }

        private int EnumToInt(E val)
        {
            var values = Enum.GetValues(typeof(E));
            return Array.IndexOf(values, val);
        }

        protected override E GetPlayerPref()
        {
            var values = Enum.GetValues(typeof(E));
            var defaultInt = EnumToInt(_defaultValue);

            var value = PlayerPrefs.GetInt(_key, defaultInt);
            // A stored position past the last value, say 5 for a three-value enum, falls through
            // to rewriting the pref with the default's position and returning the default.
            if (value < values.Length)
            {
                // Value is in enum range. Return Enum value and hope casting works!
                return (E) values.GetValue(value);
            }

            // Value is out of enum range. Reset pref value and return default value.
            SetPlayerPref(_defaultValue);
            return _defaultValue;
        }
    }

    public class GameSettingDate : GameSetting<DateTime>
    {
        public GameSettingDate(string key, DateTime defaultValue)
            : base(key, defaultValue)
        {
        }

        protected override void SetPlayerPref(DateTime newValue)
        {
            // Written with DateTime.ToString and read back with DateTime.TryParse, both using the
            // current culture's format.
            PlayerPrefs.SetString(_key, newValue.ToString());
        }

        protected override DateTime GetPlayerPref()
        {
            DateTime parseResult;
            if (DateTime.TryParse(PlayerPrefs.GetString(_key), out parseResult))
                return parseResult;

            // An unparsable stored string yields the current time rather than _defaultValue.
            return DateTime.Now;
        }
    }
}
