/*
 * What was tapped in the hamburger menu: the key of a menu or icon (string), or the title and
 * index of a sub menu (KeyValuePair<string, int>).
 */
using System;

namespace DrateMex.Controls.HamburgerSlideMenu
{
    public class HamburgerEventArgs<T> : EventArgs
    {
        public HamburgerEventArgs(T eventValue)
        {
            EventValue = eventValue;
        }

        public T EventValue { get; }
    }
}
