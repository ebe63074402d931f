/*
 * Keeps a document as a list of lines and applies edits that arrive as base64-encoded UTF-8 JSON.
 * DocumentChanged and SelectionChanged decode their payloads on a pool thread. Edits go through
 * UpdateText, which splices Lines under updateLock and then raises TextChanged. Selections go
 * straight to TextSelectionChanged, and Text converts between one string and Lines under the same
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;

namespace TextEditor
{
    [HasWebCallbacks]
    public class TextEditorModel
    {
        public string Text {
            // Taken under updateLock, as the document-change callbacks edit Lines on pool threads.
            get {
                lock (updateLock) return GetLinesOfText();
            }
            set {
                lock (updateLock) SetLinesOfText(value);
            }
        }
        /// <summary>
        /// Each entry is one line without its break, and setting Text replaces this list rather
        /// than editing it.
        /// </summary>
        public List<string> Lines { get; set; }

        public event EventHandler<TextChangedObject> TextChanged;

        public event EventHandler<Selections> TextSelectionChanged;
        private readonly object updateLock = new object();

        public TextEditorModel()
        {
            Lines = new List<string>();
        }

        [WebCallback]
        public async Task<object> DocumentChanged(string base64)
        {
            // A bad base64 string or JSON lacking a required field faults the returned task
            // instead of yielding "ok".
            return await Task.Run(() =>
            {
                // convert string in base64 to string
                var bytes = Convert.FromBase64String(base64);
                var result = JsonConvert.DeserializeObject<TextChangedObject>(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                UpdateText(result);

                return "ok";
            });
        }

        [WebCallback]
        public async Task<object> SelectionChanged(string base64)
        {
            return await Task.Run(() =>
            {
                // convert string in base64 to string
                var bytes = Convert.FromBase64String(base64);
                var result = JsonConvert.DeserializeObject<Selections>(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
                // Handlers run on the pool thread, outside updateLock.
                TextSelectionChanged?.Invoke(this, result);

                return "ok";
            });
        }

        private void UpdateText(TextChangedObject obj)
        {
            lock (updateLock)
            {
                int i = 0;
                string lineStart = "";
                string start = "";
                string end = "";

                // Get start of first line
                if (obj.From.Line < this.Lines.Count)
                {
                    lineStart = this.Lines[obj.From.Line];
                    // A column past the line end leaves start empty instead of throwing.
                    if (obj.From.Column <= lineStart.Length)
                    {
                        start = lineStart.Substring(0, obj.From.Column);
                    }
                }

                // Get end
                if (obj.To.Line < this.Lines.Count)
                {
                    lineStart = this.Lines[obj.To.Line];
                    if (obj.To.Column <= lineStart.Length)
                    {
                        end = lineStart.Substring(obj.To.Column);
                    }
                }

                // remove old lines
                var length = Math.Min(obj.To.Line - obj.From.Line + 1, this.Lines.Count);
                // Removing at the same index From..To times drops that range, because each removal
                // shifts the next line down; the count is capped at the list size.
                for (int j = 0; j < length; j++)
                {
                    this.Lines.RemoveAt(obj.From.Line);
                }

                // Builds one line per index of the old range, with start prefixed only on the
                // first, for as long as Text has entries.
                for (int j = obj.From.Line; j <= obj.To.Line; j++)
                {
                    lineStart = "";
                    i = j - obj.From.Line;
                    if (j == obj.From.Line)
                    {
                        lineStart = start;
                    }
                    if (i < obj.Text.Length)
                    {
                        lineStart += obj.Text[i];
                        if (j < this.Lines.Count)
                        {
                            this.Lines.Insert(j, lineStart);
                        }
                        else
                        {
                            this.Lines.Add(lineStart);
                        }
                    }
                }
                // i now indexes the first Text entry not yet placed. Extra entries are inserted
                // when later lines exist, or else appended.
                i++;
                if (i < obj.Text.Length)
                {
                    if (obj.To.Line < this.Lines.Count)
                    {
                        for (int j = i; j < obj.Text.Length; j++)
                        {
                            this.Lines.Insert(obj.From.Line + j, obj.Text[j]);
                        }
                    }
                    else
                    {
                        for (int j = i; j < obj.Text.Length; j++)
                        {
                            this.Lines.Add(obj.Text[j]);
                        }
                    }
                }
                // This is the index of the last inserted line, which takes the suffix kept from
                // the old To line.
                i = obj.Text.Length + obj.From.Line - 1;
                if (!String.IsNullOrEmpty(end) && i < this.Lines.Count)
                {
                    this.Lines[i] += end;
                }
                // Raise textchanged event
                OnTextChanged(obj);
            }
        }

        /// <summary>
        /// Called while updateLock is still held, so handlers see the finished edit. Monitor is
        /// reentrant, so reading Text from a handler on this thread does not block.
        /// </summary>
        private void OnTextChanged(TextChangedObject obj)
        {
            TextChanged?.Invoke(this, obj);
        }
		
        //Return lines of text as normal text
        private string GetLinesOfText()
        {
            // Always joins with "\n", so CRLF or CR breaks set through Text come back as LF.
            return String.Join("\n", Lines);
        }

        // Sets the lines of text to the lines in Value
        private void SetLinesOfText(string value)
        {
            Lines = new List<string>();
            // Listing "\r\n" first makes a CRLF pair count as one break, and an empty string
            // yields a single empty line.
            var split = new String[] { "\r\n", "\n", "\r" };
            Lines.AddRange(value.Split(split, StringSplitOptions.None));
        }
    }
}
