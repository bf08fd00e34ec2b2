using System;
using System.Linq.Expressions;

namespace LORRIRIA.Helper
{
    /// <summary>
    /// Names of members taken from lambdas, so property names survive renaming.
    /// </summary>
    public static class StaticReflection
    {
        /// <summary>
        /// Returns "Price" for o => o.Price; a value-type member reached through a boxing
        /// conversion is unwrapped first.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression does not name a member.", "expression");
            return member.Member.Name;
        }
    }
}
