/*
 * Contract for looking up localized strings by resource key or by enum value.
 */
namespace KVM.Utilities.Localization
{
    public interface ILocalizationProvider
    {
        string GetResourceString(string key);

        string GetEnumResourceString(object enumValue);
    }
}
