/*
 * Requested and permitted text lengths, with demo state, when a translation is cut.
 */
namespace JustTranslate.Translation
{
    internal class TranslationClientExceededEventArgs
    {
        public bool IsDemo { get; set; }
        public int OriginalLength { get; set; }
        public int Length { get; set; }
    }


}
