using System.Threading.Tasks;
using Xamarin.Forms;

namespace TextEditor
{
    /// <summary>
    /// Only GetRangeAsync returns a Task, so the other members must complete synchronously, even
    /// where GetRangeAsync needs to await its result.
    /// </summary>
    public interface ITextDocument
    {
        string Text { get; set; }

        /// <summary>
        /// Gets and sets the editor language.
        /// </summary>
        /// <value>The language.</value>
        string Language { get; set; }

        /// <summary>
        /// Insert text at the current cursor position.
        /// </summary>
        /// <param name="text">Text.</param>
        void InsertText(string text);

        /// <summary>
        /// Replaces the selection.
        /// </summary>
        /// <param name="text">Text.</param>
        void ReplaceSelection(string text);

        /// <summary>
        /// Gets a range of text
        /// </summary>
        /// <returns>The range async.</returns>
        /// <param name="startline">Startline.</param>
        /// <param name="startColumn">Start column.</param>
        /// <param name="endline">Endline.</param>
        /// <param name="endColumn">End column.</param>
        Task<string> GetRangeAsync(int startline, int startColumn, int endline, int endColumn);
    }
    /// <summary>
    /// Values are implicit and follow declaration order, so inserting or reordering a member
    /// renumbers every member after it. Append new themes at the end if numeric values are stored
    /// or compared.
    /// </summary>
    public enum Themes
    {
        /// <summary>
        /// Declared first, so it has value 0 and is what default(Themes) or an unassigned field
        /// holds.
        /// </summary>
        Theme_Default,
        Theme_3024Day,
        Theme_3024Night,
        Theme_Abcdef,
        Theme_AmbianceMobile,
        Theme_Ambiance,
        Theme_Base16Dark,
        Theme_Base16Light,
        Theme_Bespin,
        Theme_Blackboard,
        Theme_Cobalt,
        Theme_Colorforth,
        Theme_Darcula,
        Theme_Dracula,
        Theme_DuotoneDark,
        Theme_DuotoneLight,
        Theme_Eclipse,
        Theme_Elegant,
        Theme_ErlangDark,
        Theme_GruvboxDark,
        Theme_Hopscotch,
        Theme_Icecoder,
        Theme_Idea,
        Theme_Isotope,
        Theme_LesserDark,
        Theme_Liquibyte,
        Theme_Lucario,
        Theme_Material,
        Theme_Mbo,
        Theme_MdnLike,
        Theme_Midnight,
        Theme_Monokai,
        Theme_Neat,
        Theme_Neo,
        Theme_Night,
        Theme_OceanicNext,
        Theme_PandaSyntax,
        Theme_ParaisoDark,
        Theme_ParaisoLight,
        Theme_PastelOnDark,
        Theme_Railscasts,
        Theme_Rubyblue,
        Theme_Seti,
        Theme_Shadowfox,
        Theme_Solarized,
        Theme_Ssms,
        Theme_TheMatrix,
        Theme_TomorrowNightBright,
        Theme_TomorrowNightEighties,
        Theme_Ttcn,
        Theme_Twilight,
        Theme_VibrantInk,
        Theme_XqDark,
        Theme_XqLight,
        Theme_Yeti,
        Theme_Zenburn,
    }
}
