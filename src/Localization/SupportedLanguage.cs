namespace GaldeTro.Localization;

public enum SupportedLanguage
{
    Spanish,
    English
}
