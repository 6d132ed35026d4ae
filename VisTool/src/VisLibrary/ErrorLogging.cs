using VisTool;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace VisLibrary {
	public enum ErrorMode { CompileTime, RunTime }
	public enum Priority { Error, MsgBox }

	public class ErrorLogging {

	public	static ObservableCollection<Error> Errors;

	/// <summary>
	/// The log is truncated on the first use of the class, and AutoFlush keeps it current if the
	/// process dies.
	/// </summary>
	static	ErrorLogging() {

		Trace.AutoFlush = true;
		// The file stays open for the life of the process; the constructor throws if another
		// process holds it.
		FileStream fs = new FileStream(@VisEngine.CurrentDirectory+@"\ErrorLog.txt", FileMode.Create);
		TextWriterTraceListener tr = new TextWriterTraceListener(fs);
		Trace.Listeners.Add(tr);
		
		
		Errors = new ObservableCollection<Error>();
	}

		
		
		public static void Log(ErrorMode mode, Priority priority, string formName, string templateName, string propertyName, string errorMessage) {
			Log(mode, priority, formName, templateName, propertyName, errorMessage, "", 0, 0);
		}

		public static void Log(ErrorMode mode,  Priority priority, string formName,string templateName, string propertyName,string errorMessage,string target,int line, int col) {
				// if an error for a given template property already exists in the Errors list
				// then do not create a new entrance in the list, but simply increment the
				// the ErrorCount property of the property
			Error errorRecord=GetError(formName,templateName,propertyName);
			bool bTraceError=true;
			if(errorRecord==null){
				// this error has NOT been registered before, 
				// I create new entrance in the list of errors
				Error newError=new Error(mode, priority, formName, templateName, propertyName,errorMessage,target,line,col);
				Errors.Add(newError);
			}
			if(mode==ErrorMode.RunTime) {
				//  this will count the errors for the TemplateProperty
				TemplateProperty tp=GetProperty(formName,templateName,propertyName);
				if(tp!=null) {
					// At run time, only the first error for a property is traced, which keeps a
					// repeated failure from flooding the log or the message boxes.
					if(tp.ErrorCount>0)bTraceError=false;
					tp.ErrorCount++;
				}
			}
			if(bTraceError) {
				string msg=formName+"."+templateName+"."+propertyName;
				// A line of 0 or less means no source position.
				if(line>0)msg+=" (pos "+line.ToString()+", "+col.ToString()+")";
				string msg2=": "+errorMessage+": "+target;
				Trace.WriteLine("Error: "+msg+msg2);
				if(priority==Priority.MsgBox)
					MessageBox.Show(msg+"\n"+msg2);
			}
		}
		
		//it returns the property pointed out by the names passed to this log
		//if nothing is found it returns null
		
		public static TemplateProperty GetProperty(string frmName,string tplName,string propName) {
			FormTemplate ft;
			// Each null name gives null, because a null key would make TryGetValue throw.
			if(frmName==null || !VisEngine.Forms.TryGetValue(frmName, out ft))
				return null;
			Template t;
			if(tplName==null || !ft.Templates.TryGetValue(tplName, out t))
				return null;
				
			TemplateProperty tp;
			if(propName==null || !t.Properties.TryGetValue(propName, out tp))
				return null;
			return tp;
		}
		
		// look in the list of errors whether an 
		// error is registered for a given template property
		
		public static Error GetError(string frmName,string tplName,string propName) {
			for(int i=0;i<Errors.Count;i++){
				if (Errors[i].formName==frmName && Errors[i].templateName==tplName && Errors[i].propertyName==propName)
					return Errors[i];
			}
			return null;
		}
		//It clears the runtime errors of a form in the Errors list
		//and sets ErrorCount of their template properties to zero
		public static void ClearRuntimeErrors(string frmName) {
			for(int i=0;i<Errors.Count;i++){
				Error err=Errors[i];
				if(err.formName!=frmName)continue;
				if (err.mode== ErrorMode.RunTime) {
					TemplateProperty tp;
					tp=GetProperty(err.formName, err.templateName,err.propertyName);
					if(tp!=null)tp.ErrorCount=0;
					// Step back one so the item shifted into slot i is not skipped.
					Errors.RemoveAt(i);i--;
				}
			}
		}
		
		public static void ClearAllErrors(string frmName) {
			// Unlike ClearRuntimeErrors, this removes the form's errors of every mode.
			for(int i=0;i<Errors.Count;i++){
				Error err=Errors[i];
				if(err.formName!=frmName)continue;
				TemplateProperty tp;
				tp=GetProperty(err.formName, err.templateName,err.propertyName);
				if(tp!=null)tp.ErrorCount=0;
				Errors.RemoveAt(i);i--;
			}
		}
		//print out the Errors in a debug view or whatever
		
		static void PrintErrors() {
			Debug.Print("ERROR LIST");
			string s="";
			for(int i=0;i<Errors.Count;i++) {
				Error err=Errors[i];
				TemplateProperty tp=GetProperty(err.formName, err.templateName,err.propertyName);
				if (err.mode== ErrorMode.RunTime && tp!=null)
					s="Count: "+tp.ErrorCount.ToString()+"   ";
				else
					s="";
				s+=err.formName+"."+err.templateName+"."+err.propertyName;
				if(err.line>0)
					s+=" (pos "+err.line.ToString()+", "+err.col.ToString()+")";
				string s2=": "+err.ErrorMessage+": "+err.target;
				Debug.Print(s+s2);
			}
		}
	}

public class Error {
	public ErrorMode mode;
	public Priority  priority;
	public string    formName;
	public string    templateName;
	public string    propertyName;
	public string    ErrorMessage;
	public string    target;
    public int       line;
    public int       col;
    public int       Index = -1;   // the row index of the instance, -1 when no particular row
    /// <summary>The template of the error, null when its form or template is not open.</summary>
    public Template  tpl { get { Template t = null; FormTemplate ft; if (templateName != null && formName != null && VisEngine.Forms.TryGetValue(formName, out ft)) ft.Templates.TryGetValue(templateName, out t); return t; } }
    /// <summary>The token where the error was found: its text, line and column; an error with no line is at the end of the text (the end token has none).</summary>
    public Token     token { get { return new Token { val = target, line = line, col = col, space = "", EOF = line <= 0 }; } }
    
	public Error(ErrorMode mode, Priority priority, string formName, string templateName, string propertyName, string errorMessage, string target, int line, int col) {
		this.mode = mode;
		this.priority = priority;
		this.formName = formName;
		this.templateName = templateName;
		this.propertyName = propertyName;
		ErrorMessage = errorMessage;
		this.target = target;
        this.line = line;
        this.col = col;
	}
}
}
