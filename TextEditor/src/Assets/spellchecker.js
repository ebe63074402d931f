/* Spell checking through C# SpellChecker (Hunspell). C# calls startSpellCheck(cm) once the page
 * has loaded. Lines are sent as
 *   MisspelledSection(base64(JSON {from, to, lines: [base64(line), ...]}))
 * and the answer, JSON [{line, errors, positions: [[start, end], ...]}], is marked with
 * cm.markText(..., {className: "cm-spell-error"}). Edited lines are re-checked 400 ms after the
 * last change; spellCheckAll() (cmDelegate.invalidate) re-checks the whole document.
 * window.misspelledWords: the distinct words marked now, in document order, kept up to date
 * after every check and edit.
 * spellMenuItems(pos) -> Promise of context-menu items for a marked word at pos: suggestions
 * (FindSuggestions) and "Add to Ignore List" (AddToIgnoreList). */
var misspelledWords = [];
var startSpellCheck, spellCheckAll, spellMenuItems;
(function () {
	var cm, marks = [], dirty = null, timer, CHUNK = 100;
	function b64(s) { return xamarinInterop.base64(s); }
	function parse(r) { try { return (typeof r === "string" ? JSON.parse(r) : r) || []; } catch (e) { return []; } }
	function within(p, ms) { return Promise.race([p, new Promise(function (r) { setTimeout(r, ms); })]); }

	function refreshList() {
		var seen = {}, words = [], live = [];
		marks.forEach(function (m) { var r = m.find(); if (r) live.push({ m: m, r: r }); else m.clear(); });
		live.sort(function (a, b) { return a.r.from.line - b.r.from.line || a.r.from.ch - b.r.from.ch; });
		marks = live.map(function (x) {
			var w = cm.getRange(x.r.from, x.r.to);
			if (!seen[w]) { seen[w] = 1; words.push(w); }
			return x.m;
		});
		window.misspelledWords = words;
	}

	function check(a, b) {
		var lines = [];
		for (var i = a; i <= b; i++) lines.push(cm.getLine(i));
		var request = b64(JSON.stringify({ from: a, to: b, lines: lines.map(b64) }));
		return xamarinInterop.invoke("MisspelledSection", request).then(function (answer) {
			cm.operation(function () {
				// Lines edited since the request are skipped: their own re-check follows.
				function same(n) { return cm.getLine(n) === lines[n - a]; }
				marks = marks.filter(function (m) {
					var r = m.find();
					if (r && r.from.line >= a && r.from.line <= b && same(r.from.line)) { m.clear(); return false; }
					return true;
				});
				parse(answer).forEach(function (p) {
					if (!same(p.line)) return;
					(p.positions || []).forEach(function (q) {
						if (q[0] >= 0 && q[1] > q[0])
							marks.push(cm.markText({ line: p.line, ch: q[0] }, { line: p.line, ch: q[1] }, { className: "cm-spell-error" }));
					});
				});
			});
			refreshList();
		}, function (e) { console.warn("spellcheck: " + e.message); });
	}

	function run(a, b) {
		var p = Promise.resolve();
		b = Math.min(b, cm.lastLine());
		for (var s = a; s <= b; s += CHUNK) p = p.then(check.bind(null, s, Math.min(b, s + CHUNK - 1)));
		return p;
	}

	function onChange(_, ch) {
		var a = ch.from.line, delta = ch.text.length - ch.removed.length;
		if (dirty) {
			if (dirty[0] > a) dirty[0] = Math.max(a, dirty[0] + delta);
			if (dirty[1] > a) dirty[1] = Math.max(a, dirty[1] + delta);
			dirty = [Math.min(dirty[0], a), Math.max(dirty[1], a + ch.text.length - 1)];
		} else dirty = [a, a + ch.text.length - 1];
		clearTimeout(timer);
		timer = setTimeout(function () { var d = dirty; dirty = null; refreshList(); run(d[0], d[1]); }, 400);
	}

	startSpellCheck = function (editor) {
		if (cm) return;
		cm = editor;
		cm.on("change", onChange);
		spellCheckAll();
	};

	spellCheckAll = function () {
		if (!cm) return;
		marks.forEach(function (m) { m.clear(); });
		marks = [];
		window.misspelledWords = [];
		run(cm.firstLine(), cm.lastLine());
	};

	spellMenuItems = function (pos) {
		var m = cm && cm.findMarksAt(pos).filter(function (x) { return marks.indexOf(x) >= 0; })[0];
		if (!m) return Promise.resolve([]);
		var r = m.find(), word = cm.getRange(r.from, r.to);
		return within(xamarinInterop.invoke("FindSuggestions", b64(word)), 2000).then(parse, function () { return []; }).then(function (list) {
			var items = list.slice(0, 8).map(function (s) {
				return { label: s, action: function () { var r = m.find(); if (r) cm.replaceRange(s, r.from, r.to, "+spell"); } };
			});
			if (!items.length) items.push({ label: "(No suggestions)", disabled: true });
			items.push({
				label: "Add to Ignore List", action: function () {
					xamarinInterop.invoke("AddToIgnoreList", b64(word));
					marks.forEach(function (x) { var r = x.find(); if (r && cm.getRange(r.from, r.to) === word) x.clear(); });
					refreshList();
				}
			});
			return items;
		});
	};
})();
