/*
 * Parses a map description into a DataMap. The constructor wraps the text in a Scanner, builds an
 * Errors list over that scanner's buffer and a DataMap for the file path, then runs Parse at once.
 * Parsing is recursive descent with one token of lookahead: Get shifts la into token, the grammar
 * methods test la and consume through Expect, and values are built from token text. Property lines
 * go onto the DataMap by reflection, the database line sets its connection string, and each table
 * section builds relationships against the same DataMap. Errors are collected rather than thrown,
 * so callers check Successful afterwards.
 */
using System;
using System.Text;
using VisTool;

namespace VisTool.MapCompiler {
using System;



public class Parser {
	const int _EOF = 0;
	const int _Space = 1;
	const int _ProgramNewLine = 2;
	const int _ident = 3;
	const int _number = 4;
	const int _double = 5;
	const int _NewLine = 6;
	const int _Separator = 7;
	const int _many = 8;
	const int _one = 9;
	public const int EOF_SYM = 0;
	public const int Space_Sym = 1;
	public const int ProgramNewLine_Sym = 2;
	public const int ident_Sym = 3;
	public const int number_Sym = 4;
	public const int double_Sym = 5;
	public const int NewLine_Sym = 6;
	public const int Separator_Sym = 7;
	public const int many_Sym = 8;
	public const int one_Sym = 9;
	public const int database_Sym = 10;
	public const int colon_Sym = 11;
	public const int table_Sym = 12;
	public const int comma_Sym = 13;
	public const int nul_Sym = 14;
	public const int NOT_SYM = 15;
	public const int comment_Sym = 16;
	/// <summary>
	/// Kinds above maxT, here the comment kind 16, never reach the grammar because Get skips them.
	/// </summary>
	const int maxT = 15;
	const int _comment = 16;

	const bool T = true;
	const bool x = false;
	/// <summary>
	/// A new error is only reported once at least two tokens have been consumed since the previous
	/// one, so one mistake does not produce a cascade of messages.
	/// </summary>
	const int minErrDist = 2;
	
	public DataMap dataMap;
	public Token token;    // last recognized token

	
	public Token la;   // lookahead token
	


    public Scanner scanner;
    public Errors  errors;
	
	
	
	int errDist = minErrDist;

/// <summary>
/// Row 0 holds only EOF. Row 1 is what a value may start with: any kind but EOF, nul and comment.
/// Row 2 is what may continue a value: any kind but EOF, NewLine and comment, so a NewLine ends the
/// value.
/// </summary>
bool[,] set = {
		{T,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x},
		{x,T,T,T, T,T,T,T, T,T,T,T, T,T,x,T, x},
		{x,T,T,T, T,T,x,T, T,T,T,T, T,T,T,T, x}
	
	};
	
	

/// <summary>
/// A null text is parsed as empty input; since parsing runs inside the constructor, dataMap and
/// errors are filled when it returns.
/// </summary>
public Parser(string textToParse, string filePath){
    if (textToParse==null) {
        scanner = new Scanner("");
    } else {
        scanner = new Scanner(textToParse);
    }
    errors = new Errors(scanner);
	dataMap = new DataMap(filePath);
	
	
	
	
	Parse();
}
/// <summary>
/// Looks up a public property by name on the object's runtime type and assigns the value; a name
/// with no matching property is ignored without an error.
/// </summary>
private void SetProperty(object o,string propName,object value){
	System.Reflection.PropertyInfo pi=o.GetType().GetProperty(propName);
	if(pi!=null)pi.SetValue(o,value,null);
}
/// <summary>
/// This constructor creates no dataMap and does not parse; it only stores the given scanner and
/// error list.
/// </summary>
public Parser(Scanner scanner,Errors errors) {
    this.scanner = scanner;
    this.errors = errors;
}

/// <summary>
/// Reported at the lookahead, the token that did not fit; errDist is reset even when the message is
/// suppressed, so the quiet stretch starts over.
/// </summary>
void SynErr (int n) {
	if (errDist >= minErrDist) errors.SynErr(la.line, la.col, n);
	errDist = 0;
}

public void SemErr (string msg) {
	if (errDist >= minErrDist) errors.Error(token.line, token.col, msg);
	errDist = 0;
}
public void SemError (string msg) {
	if (errDist >= minErrDist) errors.Error(token.line, token.col, msg);
	errDist = 0;
}
/// <summary>
/// Stored with the other messages but not counted, so a parse with only warnings is still
/// Successful.
/// </summary>
public void Warning (string msg) {
	if (errDist >= minErrDist) errors.Warn(token.line, token.col, msg);
	errDist = 0;
}

public bool Successful() { return errors.count == 0; }
public String LexString() { return token.val;}
public String LookAheadString() { return la.val;}

/// <summary>
/// A scanned kind above maxT is discarded by putting la back and scanning again, so comments never
/// reach the grammar; each accepted token raises errDist by one.
/// </summary>
void Get () {
	for (;;) {
		token = la;
		la = scanner.Scan();
		if (la.kind <= maxT) { ++errDist; break; }

		la = token;
	}
}

void Expect (int n) {
	if (la.kind==n) Get(); else { SynErr(n); }
}

bool StartOf (int s) {
	return set[s, la.kind];
}

void ExpectWeak (int n, int follow) {
	if (la.kind == n) Get();
	else {
		SynErr(n);
		while (!StartOf(follow)) Get();
	}
}


/// <summary>
/// On a missing separator, reports it and skips tokens until one that may follow the separator,
/// follow the repeated item, or is EOF; returns true if recovery stopped where the separator's
/// follower may start.
/// </summary>
bool WeakSeparator(int n, int syFol, int repFol) {
	bool[] s = new bool[maxT+1];
	if (la.kind == n) {Get(); return true;}
	else if (StartOf(repFol)) {return false;}
	else {
		for (int i=0; i <= maxT; i++) {
			s[i] = set[syFol, i] || set[repFol, i] || set[0, i];
		}
		SynErr(n);
		while (!s[la.kind]) Get();
		return StartOf(syFol);
	}
}

	/// <summary>
	/// Expected input: blanks and newlines, any number of "name: value" lines, an optional
	/// separator, a required "database: value" line, then sections that each open with one or more
	/// separators and hold "table: name" plus at least one relation line.
	/// </summary>
	void Deserialization() {
		while (la.kind == Space_Sym || la.kind == NewLine_Sym) {
			if (la.kind == Space_Sym) {
				Get();
			} else {
				Get();
			}
		}
		while (la.kind == ident_Sym) {
			Modes();
		}
		if (la.kind == Separator_Sym) {
			SeparatorNewLine();
		}
		Expect(database_Sym);
		Expect(colon_Sym);
		string connectionString; 
		AnyFormulaText(out connectionString);
		dataMap.ConnectionString=connectionString;
		
		
		while (la.kind == Separator_Sym) {
			SeparatorNewLine();
			while (la.kind == Separator_Sym) {
				SeparatorNewLine();
			}
			Expect(table_Sym);
			Expect(colon_Sym);
			string fromTable="";
			AnyFormulaText(out fromTable);
			Relationship relationship;
			// The table name read above is passed to every relation in this section.
			Relation(fromTable,out relationship);
			while (la.kind == ident_Sym) {
				Relation(fromTable,out relationship);
			}
		}
	}

	void Modes() {
		string propName=""; 
		string propValue=""; 
		Expect(ident_Sym);
		propName=token.val; 
		Expect(colon_Sym);
		AnyFormulaText(out propValue);
		// For example "Title:Sales" assigns "Sales" to a DataMap property named Title if one
		// exists.
		SetProperty(dataMap,propName,propValue); 
		
	}

	void SeparatorNewLine() {
		Expect(Separator_Sym);
		while (la.kind == Space_Sym || la.kind == NewLine_Sym) {
			if (la.kind == Space_Sym) {
				Get();
			} else {
				Get();
			}
		}
	}

	/// <summary>
	/// Collects raw token text up to the NewLine that ends the line; spaces become tokens first so
	/// they are kept inside the value. The nul token stands for an empty value and needs no NewLine
	/// after it.
	/// </summary>
	void AnyFormulaText(out string formula) {
		formula=""; 
		scanner.SetIgnoreSpaceState(false);
		
		if (StartOf(1)) {
			Get();
			formula+=token.val; 
			while (StartOf(2)) {
				Get();
				formula+=token.val; 
				// A ProgramNewLine right after a token taken by the outer loop is consumed without
				// adding its text, and the token after it is added whatever its kind, joining the
				// value across lines.
				while (la.kind == ProgramNewLine_Sym) {
					Expect(ProgramNewLine_Sym);
					Get();
					formula+=token.val; 
				}
			}
			// This is restored on every path, so spaces are ignored again after the value.
			scanner.SetIgnoreSpaceState(true);
			// The ending NewLine is not part of the value; blank lines after it are consumed here.
			Expect(NewLine_Sym);
			while (la.kind == Space_Sym || la.kind == NewLine_Sym) {
				if (la.kind == Space_Sym) {
					Get();
				} else {
					Get();
				}
			}
		} else if (la.kind == nul_Sym) {
			scanner.SetIgnoreSpaceState(true);
			Get();
		} else { scanner.SetIgnoreSpaceState(true); SynErr(16); }
	}

	/// <summary>
	/// A wrong cardinality word leaves cardinality Unknown and reports error 17, but parsing still
	/// goes on to the comma and condition.
	/// </summary>
	void Relation(string fromTable, out Relationship r) {
		string ident;string defAnyFormulaText=""; 
		CardinalityType cardinality=CardinalityType.Unknown;
		
		Expect(ident_Sym);
		ident=token.val; 
		Expect(colon_Sym);
		if (la.kind == one_Sym) {
			Get();
			// "one" gives ONE and "many" gives MANY, naming the relation from the far side.
			cardinality = CardinalityType.ONE;
		} else if (la.kind == many_Sym) {
			Get();
			cardinality = CardinalityType.MANY;
		} else SynErr(17);
		Expect(comma_Sym);
		AnyFormulaText(out defAnyFormulaText);
		r=new Relationship(ident,fromTable,
				cardinality,defAnyFormulaText,dataMap); 
	}



	/// <summary>
	/// la starts as an empty token so the first Get moves it into token and fills la with the real
	/// first token; input left after the grammar is reported as "EOF expected".
	/// </summary>
	void Parse() {
		la = new Token();
		la.val = "";		
		Get();
		Deserialization();
		Expect(EOF_SYM);

	}
} // end Parser


public class ErrorRec {
	public int line, col, num;
	public string str;
	public ErrorRec next;

	public ErrorRec(int line, int col, string s) {
		this.line = line; this.col = col; str = s; next = null;
	}
}


public class Errors {
	/// <summary>
	/// One past the largest char value, so no character read from the buffer can equal it.
	/// </summary>
	const int EndOfBuffer = char.MaxValue + 1;

	public int count = 0;                                    // number of errors detected
	public string errMsgFormat = "file {0} : ({1}, {2}) {3}";
	public StringBuilder mergedList = new StringBuilder();
	Buffer buffer;
	ErrorRec first = null, last;
	bool eof = false;

	public Errors(Scanner scanner) {
		buffer = scanner.buffer;
	}

	/// <summary>
	/// CR LF counts as one break, and after a lone CR the extra character read is pushed back. eof
	/// turns true only for an empty read at the end, so a last line without a break is still
	/// returned.
	/// </summary>
	string GetLine() {
		StringBuilder line = new StringBuilder();
		int length = 0;
		int ch = buffer.Read();
		while (ch != EndOfBuffer && ch != '\r' && ch != '\n') {
			line.Append((char)ch);
			length++;
			ch = buffer.Read();
		}
		eof = (length == 0 && ch == EndOfBuffer);
		if (ch == '\r') {
			ch = buffer.Read();
			if (ch != '\n' && ch != EndOfBuffer) buffer.Pos--;
		}
		return line.ToString();
	}

	/// <summary>
	/// Example: col 5 gives four padding characters, then "^ " and the message, which puts the
	/// caret under the fifth character.
	/// </summary>
	void Display(string s, ErrorRec e) {
		mergedList.Append("**** ");
		// Copies tabs from the source line so the caret lines up, also past the line's end.
		for (int c = 1; c < e.col; c++)
			if (c <= s.Length && s[c-1] == '\t') mergedList.Append("\t"); else mergedList.Append(" ");
		mergedList.AppendLine("^ " + e.str);
	}

	/// <summary>
	/// Rewinds the shared buffer and appends each numbered source line with the records for that
	/// line beneath it. The list is walked once in stored order, so records past the text, or
	/// stored after a later line, are printed after a final bare line number. Each call appends
	/// another listing.
	/// </summary>
	public string Summarize() {
		ErrorRec rec = first;
		buffer.Pos = 0;
		int lineNumber = 1;
		string s = GetLine();
		while (!eof) {
			mergedList.AppendLine(lineNumber.ToString() + " " + s);
			while (rec != null && rec.line == lineNumber) {
				Display(s, rec);
				rec = rec.next;
			}
			lineNumber++;
			s = GetLine();
		}
		if (rec != null) {
			mergedList.AppendLine(lineNumber.ToString());
			while (rec != null) {
				Display(s, rec);
				rec = rec.next;
			}
		}
		mergedList.AppendLine();
		mergedList.AppendLine(count + " errors detected");
		switch (count) {
			case 0: return "Parsed correctly";
			case 1: return "1 error detected";
			default: return count.ToString() + " errors detected";
		}
	}

	/// <summary>
	/// Appends at the tail, so records keep the order in which they were reported.
	/// </summary>
	public void StoreError(int line, int col, string s) {
		ErrorRec rec = new ErrorRec(line, col, s);
		if (first == null) first = rec; else last.next = rec;
		last = rec;
	}

	/// <summary>
	/// Codes 0 to 15 match the token kinds and 16 and 17 are the parser's own; any other code
	/// becomes "error n".
	/// </summary>
	public void SynErr (int line, int col, int n) {
		string s;
		switch (n) {
			case 0: s = "EOF expected"; break;
			case 1: s = "Space expected"; break;
			case 2: s = "ProgramNewLine expected"; break;
			case 3: s = "ident expected"; break;
			case 4: s = "number expected"; break;
			case 5: s = "double expected"; break;
			case 6: s = "NewLine expected"; break;
			case 7: s = "Separator expected"; break;
			case 8: s = "many expected"; break;
			case 9: s = "one expected"; break;
			case 10: s = "\"database\" expected"; break;
			case 11: s = "\":\" expected"; break;
			case 12: s = "\"table\" expected"; break;
			case 13: s = "\",\" expected"; break;
			case 14: s = "\"\\0\" expected"; break;
			case 15: s = "??? expected"; break;
			case 16: s = "invalid AnyFormulaText"; break;
			case 17: s = "invalid Relation"; break;

			default: s = "error " + n; break;
		}
		StoreError(line, col, s);
		count++;
	}

	public void SemErr (int line, int col, int n) {
		StoreError(line, col, "error " + n);
		count++;
	}

	public void Error (int line, int col, string s) {
		StoreError(line, col, s);
		count++;
	}

	public void Warn (int line, int col, string s) {
		StoreError(line, col, s);
	}

	/// <summary>
	/// Prints the message to debug output and ends the whole process with exit code 1.
	/// </summary>
	public void Exception (string s) {
		System.Diagnostics.Debug.Print(s);
		Environment.Exit(1);
	}
} // end Errors

}
