/*
 * Describes a translation pair: source and target each carry text, a language and a text document.
 */
namespace JustTranslate.Translation
{
    public interface ITranslationModel
    {
        string SourceText { get; set; }

        string SourceLanguage { get; set; }

        TextDocument SourceDocument { get; set; }

        string TargetText { get; set; }

        string TargetLanguage { get; set; }

        TextDocument TargetDocument { get; set; }
    }
}
