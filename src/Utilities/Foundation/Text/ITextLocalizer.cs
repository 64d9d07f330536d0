/*
 * Localized text lookup by area and source string, with a Changed event.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Foundation.Text
{
    public interface ITextLocalizer
    {
        event Action Changed;

        string Get(string area, string source);
    }
}
