/*
 * Maps each SyntaxHighlightMode member to a mode-name string and back. GetProperString builds the
 * name from the member's identifier, turning underscores into dashes, except asn_1, which becomes
 * "asn.1". GetCodeMirrorString wraps that name in a one-field JSON object. ConvertToMode tests
 * every member against GetProperString, so both directions depend on the same conversion.
 */
using System;

namespace TextEditor
{
    public static class SyntaxHighlightModeUtils
    {
        public static string GetProperString(this SyntaxHighlightMode value)
        {
            string val = value.ToString();
            string ret = "";

            // asn_1 is the only member whose underscore becomes a dot instead of a dash.
            if (val == "asn_1")
            {
                //special
                ret = "asn.1";
            }
            else
            {
                //replace underscores with dashes
                for (int i = 0; i < val.Length; i++)
                {
                    var c = val[i];
                    // An underscore is replaced only once ret already holds text, so a leading
                    // underscore would be copied unchanged; for example, haskell_literate gives
                    // "haskell-literate".
                    if (c == '_' && ret.Length > 0)
                    {
                        ret = ret + "-";
                    }
                    else
                    {
                        ret = ret + c;
                    }
                }
            }
            return ret;
        }

        public static string GetCodeMirrorString(this SyntaxHighlightMode value)
        {
            var valueName = GetProperString(value);
            // The result is built by plain concatenation; for example, ttcn_cfg gives {"name" :
            // "ttcn-cfg" }.
            return "{\"name\" : \"" + valueName + "\" }";
        }

        public static SyntaxHighlightMode ConvertToMode(string value)
        {
            // The literal text "null", like any string that matches no member, falls through to
            // none.
            if (value != "null")
            {
                foreach (var val in Enum.GetValues(typeof(SyntaxHighlightMode)))
                {
                    var item = (SyntaxHighlightMode)val;
                    // The string Equals call compares case-sensitively, so "Python" matches
                    // nothing while "python" matches python; dashed input such as
                    // "yaml-frontmatter" is needed for underscore members.
                    if (GetProperString(item).Equals(value))
                    {
                        return item;
                    }
                }
            }
            return SyntaxHighlightMode.none;
        }
    }

    public enum SyntaxHighlightMode
    {
        /// <summary>
        /// ConvertToMode returns this member whenever no other name matches.
        /// </summary>
        none, //used for unknown modes
        apl,
        asciiarmor,
        asn_1,
        asterisk,
        brainfuck,
        clike,
        clojure,
        cmake,
        cobol,
        coffeescript,
        commonlisp,
        crystal,
        css,
        cypher,
        d,
        dart,
        diff,
        django,
        dockerfile,
        dtd,
        dylan,
        ebnf,
        ecl,
        eiffel,
        elm,
        erlang,
        factor,
        fcl,
        forth,
        fortran,
        gas,
        gfm,
        gherkin,
        go,
        groovy,
        haml,
        handlebars,
        haskell,
        /// <summary>
        /// Underscored members are written with dashes in their strings, so "haskell-literate" is
        /// the text that maps back here.
        /// </summary>
        haskell_literate,
        haxe,
        htmlembedded,
        htmlmixed,
        http,
        idl,
        javascript,
        jinja2,
        jsx,
        julia,
        livescript,
        logo,
        lua,
        markdown,
        mathematica,
        mbox,
        mirc,
        mllike,
        modelica,
        mscgen,
        mumps,
        nginx,
        nsis,
        ntriples,
        octave,
        oz,
        pascal,
        pegjs,
        perl,
        php,
        pig,
        powershell,
        properties,
        protobuf,
        pug,
        puppet,
        python,
        q,
        r,
        rpm,
        rst,
        ruby,
        rust,
        sas,
        sass,
        scheme,
        shell,
        sieve,
        slim,
        smalltalk,
        smarty,
        solr,
        soy,
        sparql,
        spreadsheet,
        sql,
        stex,
        stylus,
        swift,
        tcl,
        textile,
        tiddlywiki,
        tiki,
        toml,
        tornado,
        troff,
        ttcn,
        ttcn_cfg,
        turtle,
        twig,
        vb,
        vbscript,
        velocity,
        verilog,
        vhdl,
        vue,
        webidl,
        xml,
        xquery,
        yacas,
        yaml,
        yaml_frontmatter,
        z80,
    }
}
