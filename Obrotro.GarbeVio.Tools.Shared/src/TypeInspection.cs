using System;
using System.Linq.Expressions;

namespace Obrotro.GarbeVio.Tools
{
    public static class TypeInspection
    {
        /// <summary>
        /// The name of the member the expression reads, e.g. () => FarmName gives "FarmName".
        /// </summary>
        public static string NameOf<T>(Expression<Func<T>> expression)
        {
            Expression body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
