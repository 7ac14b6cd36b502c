using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Dapper;
using SlamCms.Common;

namespace SlamCms.Data
{
    /// <summary>
    /// Builds row readers for content query results. The generated SQL names its columns
    /// "&lt;Type&gt;.&lt;Property&gt;" ("ContentItem.ModifiedDate", "Article.Title"); Dapper maps them once
    /// each type has a ContentColumnTypeMap, which strips the prefix of the type itself or of one
    /// of its base types and ignores the columns of other content types.
    /// </summary>
    public static class Deserializer
    {
        private static readonly HashSet<Type> _mappedTypes = new HashSet<Type>();

        /// <summary>
        /// Returns a function that reads the current row of any reader with the same columns as
        /// this one into a new instance of type, typed as T.
        /// </summary>
        public static Func<IDataReader, T> GetClassDeserializer<T>(IDataReader reader, Type type, int startBound = 0, int length = -1, bool returnNullIfFirstMissing = false)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            type = type ?? typeof(T);
            if (!typeof(T).IsAssignableFrom(type))
                throw new ArgumentException("Type {0} cannot be read as {1}.".F(type.Name, typeof(T).Name), "type");

            EnsureTypeMap(type);

            return SqlMapper.GetRowParser<T>(reader, type, startBound, length, returnNullIfFirstMissing);
        }

        private static void EnsureTypeMap(Type type)
        {
            lock (_mappedTypes)
            {
                if (_mappedTypes.Contains(type))
                    return;

                SqlMapper.SetTypeMap(type, new ContentColumnTypeMap(type));
                _mappedTypes.Add(type);
            }
        }

        /// <summary>
        /// Dapper's default map plus prefixed column names. Unprefixed names keep their usual
        /// mapping, so other Dapper queries over the same type are unaffected.
        /// </summary>
        private class ContentColumnTypeMap : SqlMapper.ITypeMap
        {
            private readonly DefaultTypeMap _defaultMap;
            private readonly HashSet<string> _prefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public ContentColumnTypeMap(Type type)
            {
                _defaultMap = new DefaultTypeMap(type);

                // The type's own name and those of its base classes, e.g. Article and ContentItem.
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    _prefixes.Add(t.Name);
            }

            public ConstructorInfo FindConstructor(string[] names, Type[] types)
            {
                return _defaultMap.FindConstructor(names, types);
            }

            public ConstructorInfo FindExplicitConstructor()
            {
                return _defaultMap.FindExplicitConstructor();
            }

            public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName)
            {
                return _defaultMap.GetConstructorParameter(constructor, columnName);
            }

            public SqlMapper.IMemberMap GetMember(string columnName)
            {
                if (columnName == null)
                    return null;

                int dot = columnName.IndexOf('.');
                if (dot < 0)
                    return _defaultMap.GetMember(columnName);

                // A column of another content type, e.g. "Event.Title" while reading an Article.
                if (!_prefixes.Contains(columnName.Substring(0, dot)))
                    return null;

                return _defaultMap.GetMember(columnName.Substring(dot + 1));
            }
        }
    }
}
