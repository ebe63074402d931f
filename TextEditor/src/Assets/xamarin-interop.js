/* Page side of the callback bridge to C# (TextEditor.WebCallbackRepository).
 * xamarinInterop.invoke(name, arg1, ...) returns a Promise. It sends
 *   csharp(JSON.stringify({action: name, data: JSON.stringify({id: n, args: [arg1, ...]})}))
 * and C# answers by running xamarinInterop.resolve(n, value) or xamarinInterop.reject(n, message).
 * (csharp() is injected by the web view renderer before the page's scripts run.)
 * xamarinInterop.base64(text): UTF-8 base64, the encoding of every text argument. */
var xamarinInterop = (function () {
	var next = 1, pending = {};
	function settle(id, ok, value) {
		var p = pending[id];
		if (!p) return;
		delete pending[id];
		ok ? p.resolve(value) : p.reject(new Error(value == null ? "error" : String(value)));
	}
	return {
		invoke: function (name) {
			var id = next++, args = Array.prototype.slice.call(arguments, 1);
			return new Promise(function (resolve, reject) {
				pending[id] = { resolve: resolve, reject: reject };
				try {
					csharp(JSON.stringify({ action: name, data: JSON.stringify({ id: id, args: args }) }));
				} catch (e) {
					delete pending[id];
					reject(e);
				}
			});
		},
		resolve: function (id, value) { settle(id, true, value); },
		reject: function (id, message) { settle(id, false, message); },
		base64: function (text) {
			text = text == null ? "" : String(text);
			if (window.base64js && window.TextEncoderLite)
				return base64js.fromByteArray(new TextEncoderLite("utf-8").encode(text));
			return btoa(unescape(encodeURIComponent(text)));
		}
	};
})();
