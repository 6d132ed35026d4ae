using System;
using System.Windows;

namespace uVisStudio
{
	public partial class App : Application
	{
    	[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			this.StartupUri = new System.Uri("StudioWindow.xaml", System.UriKind.Relative);
		}

		[System.STAThreadAttribute()]
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			var app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
