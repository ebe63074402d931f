/* The editor's context menu: spelling suggestions and "Add to Ignore List" on a misspelled word
 * (spellchecker.js), then Cut, Copy, Paste and Select All. Cut and Copy also try the browser's
 * clipboard (execCommand), Paste reads it where the browser allows, else it pastes the page's
 * own last cut/copied text (see cmDelegate.js for the clipboard contract with C#). */
function codeMirrorMenu(cm) {
	function copy(cut) {
		cm.focus();
		cmDelegate.copy();
		try { document.execCommand("copy"); } catch (e) { }
		if (cut) cmDelegate.cut();
	}
	function paste() {
		var read = navigator.clipboard && navigator.clipboard.readText ? navigator.clipboard.readText() : Promise.reject();
		read.then(function (t) { cmDelegate.paste(t); }, function () { cmDelegate.paste(); });
	}
	cm.on("contextmenu", function (_, e) {
		e.preventDefault();
		var x = e.clientX, y = e.clientY, pos = cm.coordsChar({ left: x, top: y }, "window");
		var sel = cm.somethingSelected(), ro = !!cm.getOption("readOnly");
		var items = [
			{ label: "Cut", disabled: !sel || ro, action: function () { copy(true); } },
			{ label: "Copy", disabled: !sel, action: function () { copy(false); } },
			{ label: "Paste", disabled: ro, action: paste },
			"-",
			{ label: "Select All", action: cmDelegate.selectAll }
		];
		(window.spellMenuItems ? spellMenuItems(pos) : Promise.resolve([])).then(function (spell) {
			contextMenu.show(x, y, spell.length && !ro ? spell.concat("-", items) : items);
		});
	});
}
