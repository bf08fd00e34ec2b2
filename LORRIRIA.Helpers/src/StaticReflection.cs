using System;
using System.Linq.Expressions;

namespace LORRIRIA.Helper
{
    /// <summary>
    /// Takes member names from expressions, so a renamed property breaks the build instead of a
    /// binding or a notification at run time.
    /// </summary>
    public static class StaticReflection
    {
        /// <summary>
        /// Name of the member the expression reads, e.g. "IsChecked" for o => o.IsChecked.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T, object>> expression)
        {
            return GetMemberName(expression.Body);
        }

        private static string GetMemberName(Expression body)
        {
            // Value-type members are boxed to object, which wraps the member access in a Convert.
            var unary = body as UnaryExpression;
            if (unary != null)
                return GetMemberName(unary.Operand);

            var member = body as MemberExpression;
            if (member != null)
                return member.Member.Name;

            var call = body as MethodCallExpression;
            if (call != null)
                return call.Method.Name;

            throw new ArgumentException("The expression does not name a member", "expression");
        }
    }
}
