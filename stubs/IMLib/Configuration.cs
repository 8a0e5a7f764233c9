// Stand-in for the configuration library IM.Lib.Configuration (and IM.Lib.XPO), which can't be
// had: registered settings classes whose values are their defaults overlaid by the
// configuration rows of the stand-in database, and the rules that give a setting its choices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ACS.Radix;
using IM.Lib.Configuration.Mappings;
using IM.Lib.XPO;

namespace IM.Lib.XPO
{
    public class XPODBHelper
    {
        public XPODBHelper(RadixDatabase database)
        {
            Database = database;
        }

        public RadixDatabase Database { get; }
    }
}

namespace IM.Lib.Configuration
{
    /// <summary>A configuration row: the value of one setting of one settings class.</summary>
    public class Konfiguration
    {
        public string Typ { get; set; }
        public string Name { get; set; }
        public string Wert { get; set; }
    }

    /// <summary>Names the resource key of a setting's label.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }

    public static class IMConfigurationManager
    {
        private static readonly Dictionary<Type, object> _settings = new Dictionary<Type, object>();
        private static XPODBHelper _helper;

        public static string OracleDatabaseConnectionPath { get; set; }

        private static RadixDatabase Database => _helper?.Database ?? RadixDatabase.Instance;

        public static IEnumerable<object> Registered
        {
            get { lock (_settings) return _settings.Values.ToList(); }
        }

        public static void Register<T>(XPODBHelper helper) where T : new()
        {
            _helper = helper;
            Register<T>();
        }

        public static void Register<T>() where T : new()
        {
            lock (_settings)
            {
                if (!_settings.ContainsKey(typeof(T)))
                {
                    _settings[typeof(T)] = new T();
                    if (Database.IsLoaded)
                    {
                        Overlay(_settings[typeof(T)]);
                    }
                }
            }
        }

        /// <summary>The one registered instance, which the editor changes in place.</summary>
        public static T Get<T>() where T : new()
        {
            Register<T>();
            lock (_settings) return (T)_settings[typeof(T)];
        }

        public static void Load()
        {
            foreach (object settings in Registered)
            {
                Overlay(settings);
            }
        }

        /// <summary>Writes the current value of every registered setting into the configuration rows.</summary>
        public static void Save()
        {
            foreach (object settings in Registered)
            {
                string typ = settings.GetType().Name;
                foreach (var setting in Settings(settings))
                {
                    string value = Convert.ToString(setting.Value, System.Globalization.CultureInfo.InvariantCulture);
                    if (Database.Update<Konfiguration>(row => row.Typ == typ && row.Name == setting.Key, row => row.Wert = value) == 0)
                    {
                        Database.Insert(new Konfiguration { Typ = typ, Name = setting.Key, Wert = value });
                    }
                }
            }
        }

        /// <summary>Each setting of a settings class by its (dotted) name, with its value.</summary>
        public static Dictionary<string, object> Settings(object settings, string prefix = "")
        {
            var result = new Dictionary<string, object>();
            foreach (PropertyInfo property in settings.GetType().GetProperties().Where(p => p.CanWrite))
            {
                object value = property.GetValue(settings);
                if (property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
                {
                    result[prefix + property.Name] = value;
                }
                else if (value != null)
                {
                    foreach (var nested in Settings(value, prefix + property.Name + "."))
                    {
                        result[nested.Key] = nested.Value;
                    }
                }
            }
            return result;
        }

        public static void SetValue(object settings, string name, string value)
        {
            string[] path = name.Split('.');
            object target = settings;
            for (int i = 0; i < path.Length - 1 && target != null; i++)
            {
                target = target.GetType().GetProperty(path[i])?.GetValue(target);
            }
            PropertyInfo property = target?.GetType().GetProperty(path[path.Length - 1]);
            if (property != null)
            {
                property.SetValue(target, property.PropertyType == typeof(bool)
                    ? (object)(value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
                    : Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>The choices that the settings class's mapping rules give for a setting, or null.</summary>
        public static List<ValueInfo> Choices(object settings, string name)
        {
            var mappingType = settings.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMapping<>));
            if (mappingType == null)
            {
                return null;
            }
            var builder = Activator.CreateInstance(typeof(MappingsBuilder<>).MakeGenericType(settings.GetType()));
            mappingType.GetMethod("SetMappings").Invoke(settings, new[] { builder });
            var rules = (Dictionary<string, MappingRule>)builder.GetType().GetProperty("Rules").GetValue(builder);
            return rules.TryGetValue(name, out MappingRule rule) ? rule.Choices?.Invoke() : null;
        }

        private static void Overlay(object settings)
        {
            string typ = settings.GetType().Name;
            foreach (Konfiguration row in Database.Query<Konfiguration>(row => row.Typ == typ))
            {
                SetValue(settings, row.Name, row.Wert);
            }
        }
    }
}

namespace IM.Lib.Configuration.Mappings
{
    public interface IMapping<T>
    {
        void SetMappings(MappingsBuilder<T> map);
    }

    public class MappingsBuilder<T>
    {
        public Dictionary<string, MappingRule> Rules { get; } = new Dictionary<string, MappingRule>();

        public MappingRule AddRule<TValue>(Expression<Func<T, TValue>> setting)
        {
            var rule = new MappingRule();
            Rules[((MemberExpression)setting.Body).Member.Name] = rule;
            return rule;
        }
    }

    public class MappingRule
    {
        internal Func<List<ValueInfo>> Choices;

        /// <summary>The choices are the rows of a database table, each turned into a value and its text.</summary>
        public DbMappingRule<TDb> ToRadixDbObject<TDb>(Func<TDb, ValueInfo> select)
        {
            var rule = new DbMappingRule<TDb>(select);
            Choices = rule.Choices;
            return rule;
        }
    }

    public class DbMappingRule<TDb>
    {
        private readonly Func<TDb, ValueInfo> _select;
        private Func<TDb, bool> _filter = row => true;
        private Func<IEnumerable<TDb>, IEnumerable<TDb>> _order = rows => rows;

        public DbMappingRule(Func<TDb, ValueInfo> select)
        {
            _select = select;
        }

        public DbMappingRule<TDb> Filter(Func<TDb, bool> filter)
        {
            _filter = filter;
            return this;
        }

        public DbMappingRule<TDb> OrderBy<TKey>(Func<TDb, TKey> key)
        {
            _order = rows => rows.OrderBy(key);
            return this;
        }

        internal List<ValueInfo> Choices() =>
            _order(RadixDatabase.Instance.Query(_filter)).Select(_select).ToList();
    }

    public class ValueInfo
    {
        public ValueInfo(object value, string text)
        {
            Value = Convert.ToString(value);
            Text = text;
        }

        public string Value { get; }
        public string Text { get; }
    }
}
