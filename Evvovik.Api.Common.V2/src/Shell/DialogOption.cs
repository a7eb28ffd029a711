/*
 * Pairs a dialog option's text with the Action tied to it; both are stored unchecked.
 */
using System;

namespace Evvovik.Api.Common.V2.Shell
{
    public class DialogOption
    {
        public DialogOption(string description, Action callback)
        {
            Description = description;
            Callback = callback;
        }

        public string Description { get; private set; }

        public Action Callback { get; private set; }
    }
}
