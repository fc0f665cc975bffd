/*
 * Reads and writes object properties by reflection, with the property named either as a string or
 * as a lambda such as u => u.Id. The lambda overloads turn the expression body into a property
 * name through GetPropertyNameCore, then each getter and setter calls InvokeMember on the target's
 * runtime type. The getters and setters catch every exception, so a missing property, a null
 * target or a type mismatch yields default(TResult) on read, and a failed write is silent. Only
 * GetPropertyName lets exceptions reach the caller.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class PropertyUtils
    {
        /// <summary>
        /// 属性情報の名前;を取得
        /// </summary>
        /// <typeparam name="TObject">属性をもつオブジェクトの型.</typeparam>
        /// <param name="type">使いません</param>
        /// <param name="propertyRefExpr">属性を参照するラムダ式.nullを指定した場合はArgumentNullException</param>
        /// <returns>指定したラムダ式から属性情報が取得できた場合は属性の名前. それ以外はArgumentException.</returns>
        /// <example>string name = GetPropertyName((User user) => user.Id);</example>
        public static string GetPropertyName<TObject>(this TObject type, Expression<Func<TObject, object>> propertyRefExpr)
        {
            // TObject is inferred from the first argument, whose value is never read; only the
            // lambda's body is inspected.
            return GetPropertyNameCore(propertyRefExpr.Body);
        }

        /// <summary>
        /// 属性情報の名前を取得
        /// </summary>
        /// <param name="propertyRefExpr">属性を参照するラムダ式.nullを指定した場合はArgumentNullException</param>
        /// <returns>指定したラムダ式から属性情報が取得できた場合は属性の名前.それ以外はArgumentException.</returns>
        /// <example>string name = GetPropertyName((User user) => user.Id);</example>
        private static string GetPropertyNameCore(Expression propertyRefExpr)
        {
            if (propertyRefExpr == null)
            {
                throw new ArgumentNullException("propertyRefExpr", "propertyRefExpr is null.");
            }

            // A direct property access such as u => u.Name arrives as a MemberExpression.
            MemberExpression memberExpr = propertyRefExpr as MemberExpression;
            if (memberExpr == null)
            {
                UnaryExpression unaryExpr = propertyRefExpr as UnaryExpression;
                // When the lambda must return object, a value-type property is boxed, so u => u.Id
                // with an int Id arrives as Convert(u.Id); unwrapping the Convert node recovers
                // the member access.
                if (unaryExpr != null && unaryExpr.NodeType == ExpressionType.Convert)
                {
                    memberExpr = unaryExpr.Operand as MemberExpression;
                }
            }

            // Fields also produce MemberExpressions, so the member type check rejects them; for a
            // chain like u => u.A.B the outermost member, B, is the name returned.
            if (memberExpr != null && memberExpr.Member.MemberType == MemberTypes.Property)
            {
                return memberExpr.Member.Name;
            }

            throw new ArgumentException("No property reference expression was found.",
                "propertyRefExpr");
        }

        /// <summary>
        /// 属性の値を取得
        /// </summary>
        /// <typeparam name="TIn">属性をもつオブジェクトの型.</typeparam>
        /// <typeparam name="TResult">取得する属性の値の型.</typeparam>
        /// <param name="target">取得ターゲットのオブジェクト.</param>
        /// <param name="propertyRefExpr">取得する属性を指定するラムダ式.</param>
        /// <returns>属性の値.</returns>
        public static TResult GetPropertyValue<TIn, TResult>(this TIn target, Expression<Func<TIn, TResult>> propertyRefExpr)
        {
            // This default is what the method returns whenever any step below throws.
            TResult returnValue = default(TResult);
            try
            {
                // An expression that is not a property access throws ArgumentException here, and
                // the catch turns that into the default.
                string name = GetPropertyNameCore(propertyRefExpr.Body);

                // The lookup uses target's runtime type, and the unboxing cast must match exactly:
                // an int property read with TResult long throws InvalidCastException and returns
                // 0. A null target fails at GetType and also returns the default.
                returnValue = (TResult)target.GetType().InvokeMember(
                    name,
                    BindingFlags.GetProperty,
                    null,
                    target,
                    null);
            }
            catch (Exception)
            {
                // 何もしない
            }
            return returnValue;
        }

        /// <summary>
        /// 属性の値を取得
        /// </summary>
        /// <typeparam name="TResult">取得する属性の値の型.</typeparam>
        /// <param name="target">取得ターゲットのオブジェクト.</param>
        /// <param name="propertyName">取得する属性の名前.</param>
        /// <returns>属性の値.</returns>
        public static TResult GetPropertyValue<TResult>(this object target, string propertyName)
        {
            TResult returnValue = default(TResult);
            try
            {
                // As in the expression overload, a null target, an unknown name or a mismatched
                // result type ends in the catch, so callers cannot tell a failed read from a
                // property that really holds the default.
                returnValue = (TResult)target.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.GetProperty,
                    null,
                    target,
                    null);
            }
            catch (Exception)
            {
                // 何もしない
            }
            return returnValue;
        }

        /// <summary>
        /// 指定プロパティに値を設定する
        /// </summary>
        /// <typeparam name="T">値の型</typeparam>
        /// <param name="target">プロパティ所有者</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <param name="valueSet">プロパティに設定する値</param>
        public static void SetPropertyValue<T>(this object target, string propertyName, T valueSet)
        {
            // These are the only inputs rejected before reflection; any other failure is caught
            // below.
            if (target == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            try
            {
                // The value is passed in a one-element argument array; a missing or read-only
                // property or an incompatible value type throws, and the exception is ignored.
                target.GetType().InvokeMember(
                    propertyName,
                    BindingFlags.SetProperty,
                    null,
                    target,
                    new object[] { valueSet });
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        /// <summary>
        /// 属性に値を設定する
        /// </summary>
        /// <typeparam name="TIn">属性をもつオブジェクトの型.</typeparam>
        /// <typeparam name="TValue">取得する属性の値の型.</typeparam>
        /// <param name="target">設定対象オブジェクト.</param>
        /// <param name="propertyRefExpr">設定属性を指定するラムダ式.</param>
        /// <param name="valueSet">Property式に設定する値</param>
        public static void SetPropertyValue<TIn, TValue>(this TIn target, Expression<Func<TIn, TValue>> propertyRefExpr, TValue valueSet)
        {
            // A null lambda is rejected here, before its Body is read.
            if (target == null || propertyRefExpr == null)
            {
                return;
            }

            try
            {
                // A lambda that names a field or method throws ArgumentException, which the catch
                // below swallows, so the call does nothing.
                string name = GetPropertyNameCore(propertyRefExpr.Body);

                target.GetType().InvokeMember(
                    name,
                    BindingFlags.SetProperty,
                    null,
                    target,
                    new object[] { valueSet });
            }
            catch (Exception)
            {
                // 何もしない
            }
        }
    }
}
