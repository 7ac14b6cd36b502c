using System;

namespace SlamCms.Data
{
    /// <summary>
    /// A comparison used in feature level filters. SqlQueryGenerator writes ToString() straight
    /// into the SQL ("FeatureLevel &gt;= 2"), so each instance renders as its SQL operator.
    /// </summary>
    public sealed class FilterOperator
    {
        public static readonly FilterOperator Equal = new FilterOperator("=");
        public static readonly FilterOperator NotEqual = new FilterOperator("<>");
        public static readonly FilterOperator GreaterThan = new FilterOperator(">");
        public static readonly FilterOperator GreaterThanOrEqual = new FilterOperator(">=");
        public static readonly FilterOperator LessThan = new FilterOperator("<");
        public static readonly FilterOperator LessThanOrEqual = new FilterOperator("<=");

        private readonly string _sql;

        private FilterOperator(string sql)
        {
            _sql = sql;
        }

        public override string ToString()
        {
            return _sql;
        }

        /// <summary>
        /// Hashes the operator text, so QueryParameters hashes are the same across processes.
        /// </summary>
        public override int GetHashCode()
        {
            return _sql.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as FilterOperator;
            return other != null && string.Equals(other._sql, _sql, StringComparison.Ordinal);
        }
    }
}
