/*
 * Builds two self-contained HTML pages from resources embedded in this assembly: an editor page
 * and a print page. Each build runs on a background task and joins a header fragment, inlined
 * script and style tags, and files from an embedded codemirror zip, then the body fragment. Each
 * page is published through its own TaskCompletionSource, and EditorPage and PrinterPage block on
 * that task until the HTML is ready. Setup or InitAsync must run before either page is read, since
 * they create those completion sources. When the editor page is done, OnInitialized raises
 * InitializedEvent and runs EditorInitializedCommand with the page. It shares initializedLock with
 * the command setter so the command runs exactly once, whichever side comes second.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GUI.Controls;
using GUI.Ioc;
using GUI.Ioc.TinyIOC;
using PCLExt.FileStorage;
using TinyIoC;
using Xamarin.Forms;

namespace TextEditor
{
    public class Instance
    {
        /// <summary>
        /// Replaced with a fresh container on every Setup call, while Resolver is bound only when
        /// it is not yet set.
        /// </summary>
        public TinyIoCContainer Container { get; private set; }
        /// <summary>
        /// Created by InitEditorAsync and completed once with the finished editor HTML; each
        /// InitEditorAsync call replaces it with a new, uncompleted source.
        /// </summary>
        TaskCompletionSource<string> EditorCompletionSource;
        TaskCompletionSource<string> PrinterCompletionSource;
        private string baseUrl;
 

        /// <summary>
        /// Process-wide instance created on first access through _instance; the constructor is
        /// private, so this is the only way to get one.
        /// </summary>
        public static Instance Current
        {
            get
            {
                return _instance.Value;
            }
        }


        private Instance()
        {
        }

        /// <summary>
        /// Blocks the calling thread through Task.Result until the background editor build has
        /// called SetResult.
        /// </summary>
        public string EditorPage
        {
            get
            {
                return EditorCompletionSource.Task.Result;
            }
        }

        /// <summary>
        /// Setting the command after the editor page is ready runs it at once with EditorPage;
        /// setting it before leaves it for OnInitialized to run.
        /// </summary>
        public ICommand EditorInitializedCommand
        {
            get
            {
                return _editorInitialized;
            }
            set
            {
                // Under the lock either OnInitialized has run and the command runs here, or
                // OnInitialized runs it later; never both, and the page is never waited for.
                bool initialized;
                lock (initializedLock)
                {
                    _editorInitialized = value;
                    initialized = _initialized;
                }
                if (initialized)
                {
                    // The command runs after the lock is released, so initializedLock is held only
                    // while the flag and the field are exchanged.
                    value.Execute(EditorPage);
                }
            }

        }

        private ICommand _editorInitialized;
        private readonly object initializedLock = new object();
        /// <summary>
        /// Set to true once, by OnInitialized, and read together with _editorInitialized only under
        /// initializedLock.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Like EditorPage, this blocks the caller until InitPrintPageAsync's background task
        /// completes the source.
        /// </summary>
        public string PrinterPage
        {
            get
            {
                return PrinterCompletionSource.Task.Result;
            }
        }

        /// <summary>
        /// Raised from the thread-pool thread that built the editor page, not from the thread that
        /// called Setup.
        /// </summary>
        public event EventHandler InitializedEvent;  

        /// <summary>
        /// Returns as soon as both builds are started; the pages become available later through
        /// EditorPage and PrinterPage.
        /// </summary>
        public void Setup()
        {
            Container = new TinyIoCContainer();
            // Only the first container to reach this point is registered; later Setup calls still
            // create a container but leave the existing resolver in place.
            if (!Resolver.IsSet)
            {
                Resolver.SetResolver(new TinyResolver(Container));
            }
            InitAsync();
        }

        /// <summary>
        /// Starts both page builds side by side and waits for neither; callers wait by reading the
        /// page properties.
        /// </summary>
        public void InitAsync() {
            InitEditorAsync();
            InitPrintPageAsync();
        }


        /// <summary>
        /// The print page inlines jQuery, the jspdf script, the font and context-menu styles and
        /// every stylesheet in the zip, but no codemirror scripts. The cm- class names that
        /// PrintDelegate writes are styled by these sheets.
        /// </summary>
        void InitPrintPageAsync()
        {
            // The source is created before the task starts, so a PrinterPage read right after
            // InitAsync waits on this build rather than on an earlier source or on null.
            PrinterCompletionSource = new TaskCompletionSource<string>();

            Task.Run(() =>
            {
                var assembly = GetType().GetTypeInfo().Assembly;
                 var headerStream = assembly.GetManifestResourceStream("TextEditor.Assets.printheader.html");
                 var header = "";
                 using (var reader = new StreamReader(headerStream))
                 {
                     header = reader.ReadToEnd();
                 }

                 var bodyStream = assembly.GetManifestResourceStream("TextEditor.Assets.printbody.html");
                 var body = "";
                 using (var reader = new StreamReader(bodyStream))
                 {
                     body = reader.ReadToEnd();
                 }

                 var html = new StringBuilder();
                 html.AppendLine(header);
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.jquery-3.3.1.min.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.jspdf.debug.js"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.fontawesome-webfonts.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.font-awesome4.min.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.font-awesome5.min.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.contextMenu.css"));


                 // The archive wraps the resource stream and is disposed at the end of the block,
                 // so AddStyles has to read every entry completely inside it.
                 using (var archive = new ZipArchive(assembly.GetManifestResourceStream("TextEditor.Assets.codemirror.zip")))
                 {
                     AddStyles(html, archive);
                 }
                 // The body comes last, so all inlined assets sit between the header fragment and
                 // the body fragment.
                 html.Append(body);

                 PrinterCompletionSource.SetResult(html.ToString());
             });
         }

         /// <summary>
         /// An HTML page runs inline scripts in document order, so the order of these AppendLine
         /// calls is the order in which the scripts run in the page.
         /// </summary>
         public void InitEditorAsync()
         {
             // A new source per call, created before the task starts, means EditorPage waits on
             // the latest build.
             EditorCompletionSource = new TaskCompletionSource<string>();
             Task.Run(() =>
             {
                 
                 var assembly = GetType().GetTypeInfo().Assembly;
                 var headerStream = assembly.GetManifestResourceStream("TextEditor.Assets.header.html");
                 var header = "";
                 using (var reader = new StreamReader(headerStream)) {
                     header = reader.ReadToEnd();
                 }

                 var bodyStream = assembly.GetManifestResourceStream("TextEditor.Assets.body.html");
                 var body = "";
                 using (var reader = new StreamReader(bodyStream))
                 {
                     body = reader.ReadToEnd();
                 }
                 
                 var html = new StringBuilder();
                 html.AppendLine(header);
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.jquery-3.3.1.min.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.ember.min.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.xamarin-interop.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.base64js.min.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.text-encoder-lite.min.js"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.fontawesome-webfonts.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.font-awesome4.min.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.font-awesome5.min.css"));
                 html.AppendLine(GetStyleAsset("TextEditor.Assets.contextMenu.css"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.contextMenu.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.spellchecker.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.codeMirrorMenu.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.cmDelegate.js"));
                 html.AppendLine(GetScriptAsset("TextEditor.Assets.mode_test.js"));

                 // codemirror.js is appended first, then addons, then modes, so the core script
                 // runs before the archive scripts that follow it in the page.
                 using (var archive = new ZipArchive(assembly.GetManifestResourceStream("TextEditor.Assets.codemirror.zip")))
                 {
                     AddCodeMirror(html, archive);
                     AddAddOns(html, archive);
                     AddModes(html, archive);
                     AddStyles(html, archive);
                 }


                 html.Append(body);

                 // The result is set before OnInitialized runs, so the EditorPage reads inside
                 // OnInitialized and inside the command return at once instead of waiting on this
                 // same task.
                 EditorCompletionSource.SetResult(html.ToString());
                 OnInitialized();
            });
        }

        /// <summary>
        /// Reads the embedded resource with the given namespace-qualified name, for example
        /// TextEditor.Assets.contextMenu.js, and returns it as an inline script tag.
        /// </summary>
        string GetScriptAsset(string script)
        { 
            var assembly = GetType().GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream(script);
            return MakeScriptTag(stream);
        }

        /// <summary>
        /// Same as GetScriptAsset, but the resource text is wrapped in a style tag.
        /// </summary>
        string GetStyleAsset(string style)
        {
            var assembly = GetType().GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream(style);
            return MakeStyleTag(stream);
        }

        // CData is needed to deal with text containing unclosed quotes
          string MakeCData(string str) {
            
            // deal with closing script tag
            str = str.Replace("</script>", "<\\/script>");
            // In an HTML page the markers are only comments, so the code between them stays as it is.
            str = "\n//<![CDATA[\n"+str+ "\n//]]>\n";
            // For example, the text x='</script>' comes back as a newline, //<![CDATA[, a newline,
            // x='<\/script>', a newline, //]]> and a final newline.
            return str;
        }
       
        /// <summary>
        /// Adds every non-empty .css entry from any folder of the archive, in the archive's entry
        /// order, each as its own style tag.
        /// </summary>
        void AddStyles(StringBuilder stringBuilder, ZipArchive zipArchive)
        {
            foreach (var entry in zipArchive.Entries)
            {
                // Folder entries and empty files both have Length 0, so they are skipped.
                if (entry.Length == 0) continue;
                if (entry.Name.EndsWith(".css"))
                {
                    var stream = entry.Open();
                    stringBuilder.AppendLine(MakeStyleTag(stream));
                    
                }

            }
        }

        /// <summary>
        /// Returns "" while baseUrl is null. Otherwise it returns baseUrl with each portable
        /// directory separator turned into '/', so a\b becomes a/b where the separator is '\'.
        /// </summary>
        public string GetBaseUrl()
        {
            string baseUrl = "";
            if (this.baseUrl != null)
            {
                baseUrl = this.baseUrl.Replace(PortablePath.DirectorySeparatorChar, '/');
            }
            return baseUrl;
        }

        private string MakeStyleTag(Stream dataStream)
        {
            string code;
            // The reader reads the whole stream and disposes it; the CSS text is inserted
            // unchanged.
            using (var reader = new StreamReader(dataStream)) code = reader.ReadToEnd();
            return ($@"<style>{code}</style>");
        }

        /// <summary>
        /// Script text goes through MakeCData before being wrapped, unlike styles, which are
        /// inserted as read.
        /// </summary>
        private string MakeScriptTag(Stream dataStream)
        {
            string code;
            using (var reader = new StreamReader(dataStream)) code = reader.ReadToEnd();
            code = MakeCData(code);
            return ($@"<script type=""text/javascript"" charset =""utf-8"">{code}</script>");
        }

        /// <summary>
        /// Matches on the file name alone, so a codemirror.js in any folder qualifies. Only the
        /// first match in entry order is added, and nothing is appended if there is none.
        /// </summary>
        void AddCodeMirror(StringBuilder stringBuilder, ZipArchive zipArchive)
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (entry.Name.Equals("codemirror.js"))
                {
                    var stream = entry.Open();
                    stringBuilder.AppendLine(MakeScriptTag(stream));
                    break;
                }
                
            }
        }

        /// <summary>
        /// Adds the .js files under test/ in entry order, including those in deeper subfolders,
        /// since the check is on the full path.
        /// </summary>
        void AddTests(StringBuilder stringBuilder, ZipArchive zipArchive)
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (entry.Length == 0) continue;
                var name = entry.FullName;
                if (name.StartsWith("test/") && entry.Name.EndsWith(".js"))
                {
                    var stream = entry.Open();
                    stringBuilder.AppendLine(MakeScriptTag(stream));
                }
            }
        }
        /// <summary>
        /// Every .js file whose full path starts with mode/ is added, including those in nested
        /// language folders, in archive entry order.
        /// </summary>
        void AddModes(StringBuilder stringBuilder, ZipArchive zipArchive)
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (entry.Length == 0) continue;
                var name = entry.FullName;
                if (name.StartsWith("mode/") && entry.Name.EndsWith(".js"))
                {
                    var stream = entry.Open();
                    stringBuilder.AppendLine(MakeScriptTag(stream));
                }
            }
        }
        /// <summary>
        /// Like AddModes, but for addon/, and any path containing runmode.node.js is left out.
        /// </summary>
        void AddAddOns(StringBuilder stringBuilder, ZipArchive zipArchive)
        {
            foreach (var entry in zipArchive.Entries)
            {
                if (entry.Length == 0) continue;
                var name = entry.FullName;
                if (name.StartsWith("addon/") && !name.Contains("runmode.node.js") && entry.Name.EndsWith(".js"))
                {
                    var stream = entry.Open();
                    stringBuilder.AppendLine(MakeScriptTag(stream));
                }

            }
        }
       
        /// <summary>
        /// Runs on the editor build's background thread after the page is set; the event fires
        /// before the command is run.
        /// </summary>
        protected virtual void OnInitialized()
        {
            if (InitializedEvent != null)
            {
                InitializedEvent(this, EventArgs.Empty);
            }

            ICommand editorInitialized;
            lock (initializedLock)
            {
                _initialized = true;
                editorInitialized = _editorInitialized;
            }
            if (editorInitialized != null)
            {
                // EditorPage is already completed at this point, so this call does not block.
                editorInitialized.Execute(EditorPage);
            }
        }
        /// <summary>
        /// With PublicationOnly, threads racing on first access may each construct an Instance, but
        /// all of them get the single value that is published first. The empty constructor makes
        /// the extra objects inert.
        /// </summary>
        static Lazy<Instance> _instance = new Lazy<Instance>(() =>
        {
            return new Instance();
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }
}
