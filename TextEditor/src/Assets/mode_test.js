/* Mode-test harness stand-in: CodeMirror's mode tests (mode/<name>/test.js) call test.mode()
 * and test.indentation(). The page runs no tests, so these are no-ops; they keep a zip that
 * carries such files from breaking the page. */
var test = window.test || { mode: function () { }, indentation: function () { } };
