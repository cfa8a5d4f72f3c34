/*
 * Looks up display text in the Strings resource table, and resolves enum values through a key
 * qualified by their type, falling back to the value's own name.
 */
using KVM.Utilities.Localization;

namespace KVM.GUI.Localization
{
    public class KvmLocalizationProvider: ILocalizationProvider
    {
        public KvmLocalizationProvider()
        {
        }


        public string GetResourceString(string key)
        {
            return Strings.ResourceManager.GetString(key);
        }

        public string GetEnumResourceString(object enumValue)
        {
            if (enumValue == null) return null;
            if (!enumValue.GetType().IsEnum) return null;

            var enumType = enumValue.GetType();
            // The type formats as its full name, so a value Red of enum Demo.Color gives key
            // Demo.Color_Red; missing or empty text falls back to ToString, giving Red.
            var resourceKey = string.Format("{0}_{1}", enumType, enumValue);
            var resourceValue = GetResourceString(resourceKey);

            if (!string.IsNullOrEmpty(resourceValue))
            {
                return resourceValue;
            }

            return enumValue.ToString();
        }
    }
}
