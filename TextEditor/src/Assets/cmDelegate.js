/* cmDelegate: what C# (TextEditorView) calls as `cmDelegate.<function>(<JSON args>);`.
 * Return values reach C# as strings (a number as its decimal text). Functions doing
 * asynchronous work return nothing, never a Promise.
 *
 * Clipboard contract (the page's clipboard is not the desktop's):
 *   copy()      returns the selected text ("" if none); C# puts it on the desktop clipboard.
 *   cut()       returns the selected text and deletes it.
 *   paste(text) inserts text (C# passes the desktop clipboard's text) over the selection;
 *               without an argument it inserts the page's own last cut/copied text.
 *
 * Reports to C# (TextEditorModel), as UTF-8 base64 of JSON:
 *   DocumentChanged({from:{line,ch}, to:{line,ch}, text:[...], removed:[...], origin})
 *     for every CodeMirror change, sent one after another so C# applies them in order;
 *   SelectionChanged({ranges:[{anchor:{line,ch}, head:{line,ch}}]}), debounced.
 *
 * Other calls: setText(text), setFont(Font JSON), setTheme(name), setEnabled(bool), setFocus(),
 * getRange(l1, c1, l2, c2) (with one argument: the text of that line), replaceRange(text, l1, c1,
 * l2, c2), getFirstLine()/getLastLine() (text of that line), getLineCount(), getSelection(),
 * replaceSelection(text), undo(), redo(), find([query]), replace([query, replacement]), delete(),
 * selectAll(), print(), invalidate() (spelling re-check). */
var cmDelegate = (function () {
	var cm, clip = "", queue = Promise.resolve(), selTimer;
	function b64(s) { return xamarinInterop.base64(s); }
	function pos(p) { return { line: p.line, ch: p.ch }; }
	function P(line, ch) { return CodeMirror.Pos(+line || 0, +ch || 0); }
	function str(v) { return v == null ? "" : String(v); }

	// Sends in order: each call waits for C#'s answer to the previous one (or 3 s at most).
	function send(name, obj) {
		var data = b64(JSON.stringify(obj));
		queue = queue.then(function () {
			return new Promise(function (done) {
				xamarinInterop.invoke(name, data).then(done, done);
				setTimeout(done, 3000);
			});
		});
	}

	function themeName(t) {
		if (typeof t === "string" && /^\s*[{"]/.test(t)) try { t = JSON.parse(t); } catch (e) { }
		if (t && typeof t === "object") t = t.name || t.theme;
		t = str(t || "default").replace(/^Theme_/, "").replace(/([a-z0-9])([A-Z])/g, "$1-$2").toLowerCase();
		return { "ambiance-mobile": "ambiance", solarized: "solarized light" }[t] || t;
	}

	function findNext(q) {
		var c = cm.getSearchCursor(q, cm.getCursor("to"));
		if (!c.findNext()) { c = cm.getSearchCursor(q, P(cm.firstLine(), 0)); if (!c.findNext()) return false; }
		cm.setSelection(c.from(), c.to());
		cm.scrollIntoView({ from: c.from(), to: c.to() });
		return true;
	}

	function printDoc() {
		var invoke = xamarinInterop.invoke, p = invoke("NewDocument");
		function token(text, css) { p = p.then(function () { return invoke("AddHtmlToken", b64(text), css); }); }
		for (var i = cm.firstLine(); i <= cm.lastLine(); i++) {
			var run = null; // consecutive tokens of one class are sent as one
			cm.getLineTokens(i, true).forEach(function (t) {
				var css = t.type ? "cm-" + t.type.trim().split(/\s+/).join(" cm-") : null;
				if (run && run.css !== css) { token(run.text, run.css); run = null; }
				run = run ? (run.text += t.string, run) : { text: t.string, css: css };
			});
			if (run) token(run.text, run.css);
			token("\n", null);
		}
		p.then(function () { return invoke("DocumentCompleted"); }).catch(function (e) { console.error("print: " + e.message); });
	}

	return {
		attach: function (c) {
			cm = c;
			cm.on("change", function (_, ch) {
				send("DocumentChanged", { from: pos(ch.from), to: pos(ch.to), text: ch.text, removed: ch.removed || [], origin: ch.origin || "" });
			});
			cm.on("cursorActivity", function () {
				clearTimeout(selTimer);
				selTimer = setTimeout(function () {
					send("SelectionChanged", { ranges: cm.listSelections().map(function (r) { return { anchor: pos(r.anchor), head: pos(r.head) }; }) });
				}, 150);
			});
		},
		setText: function (text) {
			text = str(text);
			if (text === cm.getValue()) return;
			var fresh = !cm.historySize().undo;
			cm.setValue(text);
			if (fresh) cm.clearHistory();
		},
		setFont: function (f) {
			if (typeof f === "string") try { f = JSON.parse(f); } catch (e) { f = { FontFamily: f }; }
			f = f || {};
			function g(k) { return f[k] !== undefined ? f[k] : f[k.charAt(0).toLowerCase() + k.slice(1)]; }
			var family = str(g("FontFamily")).replace(/["']/g, ""), size = +g("FontSize") || 0, attr = g("FontAttributes") || 0;
			if (g("UseNamedSize") || size <= 0) size = [13, 10, 12, 14, 18][+g("NamedSize")] || 13;
			var style = cm.getWrapperElement().style, text = typeof attr === "string";
			style.fontFamily = family ? '"' + family + '", monospace' : "";
			style.fontSize = size + "px";
			style.fontWeight = (text ? /bold/i.test(attr) : attr & 1) ? "bold" : "";
			style.fontStyle = (text ? /italic/i.test(attr) : attr & 2) ? "italic" : "";
			cm.refresh();
		},
		setTheme: function (t) { cm.setOption("theme", themeName(t)); },
		setEnabled: function (on) {
			on = !(on === false || on === "false");
			cm.setOption("readOnly", on ? false : "nocursor");
			cm.getWrapperElement().classList.toggle("cm-disabled", !on);
		},
		setFocus: function () { cm.focus(); },
		getRange: function (l1, c1, l2, c2) {
			if (arguments.length < 4) return str(cm.getLine(+l1));
			return cm.getRange(P(l1, c1), P(l2, c2));
		},
		replaceRange: function (text, l1, c1, l2, c2) {
			cm.replaceRange(str(text), P(l1, c1), l2 == null ? undefined : P(l2, c2), "+replace");
		},
		getFirstLine: function () { return str(cm.getLine(cm.firstLine())); },
		getLastLine: function () { return str(cm.getLine(cm.lastLine())); },
		getLineCount: function () { return cm.lineCount(); },
		getSelection: function () { return cm.getSelection(); },
		replaceSelection: function (text) { cm.replaceSelection(str(text)); },
		copy: function () { return clip = cm.getSelection(); },
		cut: function () {
			clip = cm.getSelection();
			if (clip) cm.replaceSelection("", null, "cut");
			return clip;
		},
		paste: function (text) {
			cm.replaceSelection(typeof text === "string" ? text : clip, null, "paste");
			cm.focus();
		},
		undo: function () { cm.undo(); },
		redo: function () { cm.redo(); },
		find: function (q) {
			if (q == null || q === "") { cm.execCommand("find"); return; }
			return String(findNext(str(q)));
		},
		replace: function (q, r) {
			if (q == null || q === "") { cm.execCommand("replace"); return; }
			var n = 0;
			cm.operation(function () {
				for (var c = cm.getSearchCursor(str(q)); c.findNext(); n++) c.replace(str(r), "+replace");
			});
			return n;
		},
		"delete": function () {
			if (cm.somethingSelected()) cm.replaceSelection("", null, "+delete");
			else cm.execCommand("delCharAfter");
		},
		selectAll: function () { cm.execCommand("selectAll"); cm.focus(); },
		print: function () { printDoc(); },
		invalidate: function () { if (window.spellCheckAll) spellCheckAll(); }
	};
})();
