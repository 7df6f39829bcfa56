/*
 * A class attribute that records an extension author's name in Name; only one is allowed on each
 * class.
 */
using System;

namespace Sysazo.Core.Model
{
    /// <summary>
    /// The author of an extension.
    /// </summary>
    [Serializable, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class AuthorAttribute : Attribute
    {
        public AuthorAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
