/*
 * Outcomes a translation client can report, either success or kinds of failure.
 */
namespace JustTranslate.Translation
{
    public enum TranslationClientStatus
    {
        Success,
        NoConnection,
        ServiceUnreachable,
        ServiceRefused,
        Unknown
    }
}
