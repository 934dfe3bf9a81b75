/*
 * Attribute, usable on any target, that records at construction a read-only flag saying whether
 * the marked element is localizable.
 */
namespace System.ComponentModel
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableAttribute : Attribute
    {
        public LocalizableAttribute(Boolean isLocalizable)
        {
            IsLocalizable = isLocalizable;
        }

        public Boolean IsLocalizable { get; private set; }
    }
}
