using System;
using System.Linq.Expressions;

namespace Pelretix.Utils
{
    public static class PropertySupport
    {
        // () => Title 得到 "Title"
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
