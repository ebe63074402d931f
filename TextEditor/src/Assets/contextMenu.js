/* A tiny context menu: contextMenu.show(x, y, items), contextMenu.hide().
 * An item is {label, action, disabled} or "-" (a separator). The menu closes on a click
 * elsewhere, Escape, scrolling or resizing. */
var contextMenu = (function () {
	var menu = null;
	function hide() { if (menu) { menu.parentNode.removeChild(menu); menu = null; } }
	function show(x, y, items) {
		hide();
		menu = document.createElement("ul");
		menu.className = "ctx-menu";
		// Keeps the focus (and the selection) in the editor while the menu is used.
		menu.addEventListener("mousedown", function (e) { e.preventDefault(); });
		items.forEach(function (it) {
			var li = document.createElement("li");
			if (it === "-") li.className = "ctx-sep";
			else {
				li.textContent = it.label;
				if (it.disabled) li.className = "ctx-disabled";
				else li.addEventListener("click", function () { hide(); it.action(); });
			}
			menu.appendChild(li);
		});
		document.body.appendChild(menu);
		menu.style.left = Math.max(0, Math.min(x, window.innerWidth - menu.offsetWidth)) + "px";
		menu.style.top = Math.max(0, Math.min(y, window.innerHeight - menu.offsetHeight)) + "px";
	}
	document.addEventListener("mousedown", function (e) { if (menu && !menu.contains(e.target)) hide(); }, true);
	document.addEventListener("keydown", function (e) { if (e.key === "Escape") hide(); }, true);
	window.addEventListener("resize", hide);
	window.addEventListener("blur", hide);
	document.addEventListener("scroll", hide, true);
	return { show: show, hide: hide };
})();
