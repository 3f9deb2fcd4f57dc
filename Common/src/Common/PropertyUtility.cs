using System;
using System.Linq.Expressions;

namespace Common
{
    public static class PropertyUtility
    {
        /// <summary>
        /// The name of the property the expression reads, as in () => item.Name.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression
                         ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property", nameof(property));
            }
            return member.Member.Name;
        }
    }
}
