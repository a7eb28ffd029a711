/*
 * Registers a dependency property named after the CLR property that the lambda selects, so the
 * name is checked by the compiler instead of being written as a string.
 */
using System;
using System.Linq.Expressions;
using System.Windows;

namespace VelnoLin.Fundamentals.UI.Controls.Common
{
    public static class DependencyPropertyUtil
    {
        /// <summary>
        /// Registers a property of type TValue owned by TOwner. Example: (ResizableGrid s) =>
        /// s.ColumnMinWidth with double.NaN registers "ColumnMinWidth" defaulting to NaN.
        /// </summary>
        public static DependencyProperty Register<TValue, TOwner>(Expression<Func<TOwner, TValue>> property, TValue defaultValue = default(TValue))
            where TOwner : DependencyObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(defaultValue));
        }
    }
}
