/*
 * Looks up an enum value's display text in a resource set, keyed by the type's full name and the
 * value name.
 */
using System;
using System.Resources;

namespace KVM.Utilities.Extensions
{
    public static class EnumExtensions
    {
        public static string GetLocalizedEnumValueDisplayName(this Enum enumValue, Type resourceType)
        {
            ResourceManager resourceManager = new ResourceManager(resourceType);
            Type type = enumValue.GetType();

            // Value Red of enum App.Colour gives the key "App.Colour_Red"; if that key is missing,
            // the result is "Red".
            string resourceKey = String.Format("{0}_{1}", type.ToString(), enumValue.ToString());
            string displayValue = resourceManager.GetString(resourceKey);

            return displayValue ?? enumValue.ToString();
        }
    }
}
