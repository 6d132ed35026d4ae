using System;

// The map-file (.vism) scanner that MapCompiler/Parser.cs was generated against. The original
// was not shipped; this one is written from the parser's token kinds and the map format.

namespace VisTool.MapCompiler {

/// <summary>
/// The map text in memory. Read returns EOF past the end, and Pos may be set to read again.
/// </summary>
public class Buffer {
	public const int EOF = char.MaxValue + 1;

	string text;
	int pos;

	public Buffer(string text) {
		this.text = text ?? "";
	}

	public int Read() {
		if (pos < text.Length) return text[pos++];
		return EOF;
	}

	public int Peek() {
		if (pos < text.Length) return text[pos];
		return EOF;
	}

	public string GetString(int beg, int end) {
		return text.Substring(beg, end - beg);
	}

	public int Pos {
		get { return pos; }
		set { pos = Math.Max(0, Math.Min(value, text.Length)); }
	}
}

/// <summary>
/// Splits the map text into the tokens of Parser: kinds 0-15 and the comment pragma 16.
/// Blanks are skipped until the parser asks for them with SetIgnoreSpaceState(false).
/// </summary>
public class Scanner {
	const int EOF = Buffer.EOF;

	public Buffer buffer;
	bool ignoreSpace = true;
	int ch;             // current character
	int pos;            // position of ch
	int line = 1, col;  // line and column of ch, both starting at 1

	public Scanner(string text) {
		buffer = new Buffer(text);
		NextCh();
	}

	public void SetIgnoreSpaceState(bool ignore) {
		ignoreSpace = ignore;
	}

	void NextCh() {
		// A lone CR ends a line too, as in Errors.GetLine.
		if (ch == '\n' || ch == '\r' && buffer.Peek() != '\n') { line++; col = 0; }
		pos = buffer.Pos;
		ch = buffer.Read();
		col++;
	}

	static bool IsLetter(int c) { return c < EOF && char.IsLetter((char)c); }
	static bool IsDigit(int c) { return c >= '0' && c <= '9'; }
	static bool IsBlank(int c) { return c == ' ' || c == '\t'; }

	public Token Scan() {
		while (ignoreSpace && IsBlank(ch)) NextCh();
		Token t = new Token();
		t.pos = pos; t.col = col; t.line = line;
		if (ch == EOF) { t.kind = Parser.EOF_SYM; t.val = ""; return t; }

		if (IsLetter(ch)) {
			do NextCh(); while (IsLetter(ch) || IsDigit(ch) || ch == '_');
			t.kind = Parser.ident_Sym;
		} else if (IsDigit(ch)) {
			do NextCh(); while (IsDigit(ch));
			t.kind = Parser.number_Sym;
			if (ch == '.' && IsDigit(buffer.Peek())) {
				NextCh();
				do NextCh(); while (IsDigit(ch));
				t.kind = Parser.double_Sym;
			}
		} else if (IsBlank(ch)) {
			do NextCh(); while (IsBlank(ch));
			t.kind = Parser.Space_Sym;
		} else if (ch == '\r' || ch == '\n') {
			SkipNewLine();
			t.kind = Parser.NewLine_Sym;
		} else if (ch == '-' && buffer.Peek() == '-') {
			do NextCh(); while (ch == '-');
			t.kind = Parser.Separator_Sym;
		} else if (ch == '_' && (buffer.Peek() == '\r' || buffer.Peek() == '\n')) {
			// Line continuation: the mark and the line break are one token.
			NextCh();
			SkipNewLine();
			t.kind = Parser.ProgramNewLine_Sym;
		} else if (ch == '\'') {
			// The comment runs to the end of the line; the line break stays a NewLine token.
			do NextCh(); while (ch != '\r' && ch != '\n' && ch != EOF);
			t.kind = Parser.comment_Sym;
		} else {
			switch (ch) {
				case ':': t.kind = Parser.colon_Sym; break;
				case ',': t.kind = Parser.comma_Sym; break;
				case '\0': t.kind = Parser.nul_Sym; break;
				default: t.kind = Parser.NOT_SYM; break;
			}
			NextCh();
		}
		t.val = buffer.GetString(t.pos, pos);

		if (t.kind == Parser.ident_Sym) {
			// Keywords are case-sensitive, as in Coco/R without IGNORECASE.
			switch (t.val) {
				case "database": t.kind = Parser.database_Sym; break;
				case "table": t.kind = Parser.table_Sym; break;
				case "one": t.kind = Parser.one_Sym; break;
				case "many": t.kind = Parser.many_Sym; break;
			}
		}
		return t;
	}

	// Consumes CR LF, LF or a lone CR.
	void SkipNewLine() {
		if (ch == '\r') NextCh();
		if (ch == '\n') NextCh();
	}
}

}
