/*
 * Pairs a translation model with the page document opened for it.
 */
using AngleSharp.Dom;

namespace JustTranslate.Translation
{
    public class TranslationConnection
    {
        public ITranslationModel model { get; set; }
        public IDocument document { get; set; }
    }
}
