/*
 * Describes one ticker button: its label is localized from the key once, at construction, while
 * action and args are passed on unchanged.
 */
using Sy.Util;

namespace App.View.Ticker
{
    public class TickerButtonOption
    {
        public string text;
        public string action;
        public string args;

        public TickerButtonOption(string textKey, string action, string args = null)
        {
            text = Localization.Get(textKey);
            this.action = action;
            this.args = args;
        }
    }
}
