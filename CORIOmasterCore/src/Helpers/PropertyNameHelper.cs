using System;
using System.Linq.Expressions;

namespace CORIOmaster.Core.Helpers
{
    public static class PropertyNameHelper
    {
        /// <summary>
        /// The name of the property that the expression reads: () => IPAddress gives "IPAddress".
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression.Body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("The expression does not read a property", nameof(propertyExpression));
        }
    }
}
