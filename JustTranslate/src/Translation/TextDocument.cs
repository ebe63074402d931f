using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace JustTranslate.Translation
{
    public class TextDocument : List<TextParagraph>
    {
        static void AddSection(TextDocument doc, string text)
        {
            doc.Add(new TextParagraph(text));
        }

        public static TextDocument createText(string input)
        {
            var results = new TextDocument();

            // Splits after a punctuation mark followed by an optional space and a line break,
            // keeping that break on the preceding piece.
            var aSourceText = Regex.Split(input, @"(?<=(\p{P})\p{Zs}?[\n\r])");
            string resultParagraph = "";

            foreach (string paragraph in aSourceText)
            {
                // Pieces over 2000 characters are cut by sentence; whatever the split leaves over
                // becomes the start of the next paragraph.
                if (paragraph.Length > 2000)                                        // paragraph to long?
                {
                    resultParagraph = SplitBigParagraph(results, paragraph);        // divide it in smaller ones
                }
                else
                if (paragraph.Length > 0)
                {
                    // A piece holding only punctuation ends the running paragraph, so it can add
                    // an empty or whitespace-only section.
                    if (Regex.Replace(paragraph, @"\p{P}", "").Length > 0)      // paragraph is not only punctuation
                        resultParagraph += Regex.Replace(paragraph, @"[\n\r]"," ");     // so replace line breaks with spaces
                    else
                    {                                                                   // paragraph only contains punctuation 
                        AddSection(results, resultParagraph);                           // end the last one 
                        resultParagraph = "";                                           // start a new one 
                    }
                }
            }
            // Text after the last punctuation-only piece is still pending here and would be lost
            // without this.
            if (resultParagraph.Trim().Length > 0)                                            // We didn't catch last section
                AddSection(results, resultParagraph);                               // so add the rest of the text


            return results;
        }

        /// <summary>
        /// Devide long paragraphs to smaller ones (less then 2000 chars)
        /// </summary>
        static string SplitBigParagraph(TextDocument doc, string paragraph)
        {
            var resultParagraph = "";
            // Part count rounds up, so 4500 characters give 3 parts with a target size (max) of
            // 1500 each.
            var partNum = paragraph.Length / 2000;

            // two to 2000+ characters Split
            if ((paragraph.Length % 2000) > 0)                                          // Leftover len left?
            {
                partNum = partNum + 1;                                                  // one part more
            }
            int max = paragraph.Length / partNum;

            // long text Split
            string[] aSplitOffs = Regex.Split(paragraph, @"([.?!。？！])");
            foreach (var splitOff in aSplitOffs)
            {
                var oldPartLength = resultParagraph.Length;
                var newPartLength = splitOff.Length;

                if ((oldPartLength + newPartLength) <= max)
                {
                    resultParagraph += splitOff;                                        // last SplitOff could be put to the section
                }
                else
                {
                    // Above the target size but under 2000, the piece is still appended, and a
                    // sentence terminator closes the section there.
                    if ((oldPartLength + newPartLength) > max
                        && (oldPartLength + newPartLength) < 2000)
                    {
                        resultParagraph += splitOff;                                    // last SplitOff too long -> give it a try to remain under 2000
                        if (Regex.IsMatch(splitOff, @"[.?!。？！]"))
                        {
                            AddSection(doc, resultParagraph);                           // add section to result list
                            resultParagraph = "";
                        }
                    }
                    else
                    {
                        AddSection(doc, resultParagraph);                               // add section to result list
                        // Leading whitespace is trimmed so the new section does not start with the
                        // gap left after the terminator.
                        resultParagraph = splitOff.TrimStart();                         // Start new section with last splitOff
                    }
                }
            }
            // The unfinished tail goes back to the caller rather than into the document.
            return resultParagraph;
        }

        public static string ToString(TextDocument document)
        {
            var resultDocument = new System.Text.StringBuilder();

            foreach (var section in document)
            {
                // AppendLine puts each section on its own line, so the result ends with a newline.
                resultDocument.AppendLine(section.Text);
            }

            return resultDocument.ToString();
        }
    }
}
