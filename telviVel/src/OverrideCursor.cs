using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;


namespace telviVel
{
    /// <summary>
    /// Exception free method to override cursor app-wide.
    /// Uses stack-based implementation in case override is requested
    /// multiple times.
    /// Works around common XAML problems when Cursor* properties don't inherit correctly
    /// when elements are not part of Visual tree.
    /// Usage:
    /// using( new OverrideCursor( Cursors.Wait ) )
    ///     { do something long here }
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        /// <summary>
        /// Pushes every cursor, even a repeat, so each Dispose pops exactly one entry. Instances
        /// must be disposed in reverse order of creation.
        /// </summary>
        public OverrideCursor(Cursor changeToCursor)
        {
            s_Stack.Push(changeToCursor);

            if (Mouse.OverrideCursor != changeToCursor) Mouse.OverrideCursor = changeToCursor;
        }

        #region IDisposable Members

        /// <summary>
        /// Restores the cursor below the top of the stack, or clears the override when the stack is
        /// empty. Disposing twice pops another caller's entry, and popping an empty stack throws.
        /// </summary>
        public void Dispose()
        {
            s_Stack.Pop();

            Cursor cursor = s_Stack.Count > 0 ? s_Stack.Peek() : null;

            if (Mouse.OverrideCursor != cursor) Mouse.OverrideCursor = cursor;
        }

        #endregion

        /// <summary>
        /// Shared across all instances and meant for the UI thread only; it is not synchronized.
        /// </summary>
        private static Stack<Cursor> s_Stack = new Stack<Cursor>();
    }
}
