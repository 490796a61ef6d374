/*
 * Builds a sentence-capitalizing keyboard once, on first read through Lazy, and hands that same
 * instance to every caller.
 */
using System;
using Xamarin.Forms;

namespace EvreNix.Mobile.Helpers
{
    public static class Keyboards
    {
        private static Lazy<Keyboard> _capitalize = new Lazy<Keyboard>(() => Keyboard.Create(KeyboardFlags.CapitalizeSentence));
        public static Keyboard Capitalize
        {
            get
            {
                return _capitalize.Value;
            }
        }
    }
}
