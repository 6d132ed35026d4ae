/*
 * Acts as the main studio window. At construction it registers itself with StudioBase and wires
 * checkbox and text box handlers that copy UI values into static settings on VisEngine and on this
 * window. It also builds the property-box manager over four dock grids. When a map file opens,
 * MapFileOpened pulls those settings back into the controls. The docking layout is restored from
 * WindowPositions.xml on load and written back on closing, after all files are saved and the grids
 * closed. Menu handlers dispatch by comparing the sender with each menu item, and each time a form
 * is shown the interaction combo index selects the engine's interaction mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using VisTool;

namespace uVisStudio
{
  /// <summary>
  /// Interaction logic for StudioWindow.xaml
  /// </summary>
  public partial class StudioWindow : Window
  {
    public const int MaxPropertyGrids = 4;
    /// <summary>
    /// Toggled by AutoRefreshClick; it stays true until the refresh checkbox is clicked.
    /// </summary>
    public static bool Refresh = true;
    /// <summary>
    /// Toggled by SuggestionClick from the help checkbox.
    /// </summary>
    public static bool SuggestHelp;
    private VisPropertyBox.PropertyBoxManager propertyBoxManager;
    private Controller controller= Controller.Instance;


    public StudioWindow()
    {
      new VisDesigner.FormInteraction();
      StudioBase.Studio = this;
      InitializeComponent();

      // Uses the name of the folder that holds the current directory, so C:\a\b\c gives "b".
      Title = Directory.GetParent(VisEngine.CurrentDirectory).Name;

      // Lines up the window's right edge with the primary screen's right edge, using the Width
      // that InitializeComponent set from the XAML.
      Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Right - Width;

      Closing += StudioWindowClosing;
      // The layout is restored only once the dock manager has loaded.
      dockManager.Loaded += StudioWindowLoaded;


      LimitedRowsCB.Click += LimitedRowsClick;
      MaxRows.TextChanged += MaxRowsTextChanged;
      helpCB.Click += SuggestionClick;
      refreshCB.Click += AutoRefreshClick;

      simulatedTimeCB.Click += SimulatedTimeCBClick;
      simulatedDateTextbox.TextChanged += simulatedDateTextboxTextChanged;
      simulatedUpdateCB.Click += simulatedUpdateCBClick;
      dayIncrementTextbox.TextChanged += dayIncrementTextboxTexChanged;

      OpenFileCommand.MapFileOpened += MapFileOpened;

      VisEngine.ShowForm += UpdateDesignSelection;

      List<VisPropertyBox.StudioGrid> grids = new List<VisPropertyBox.StudioGrid>();
      var grid1 = new VisPropertyBox.StudioGrid(dockContent1, dock1);
      var grid2 = new VisPropertyBox.StudioGrid(dockContent2, dock2);
      var grid3 = new VisPropertyBox.StudioGrid(dockContent3, dock3);
      var grid4 = new VisPropertyBox.StudioGrid(dockContent4, dock4);

      grids.Add(grid1);
      grids.Add(grid2);
      grids.Add(grid3);
      grids.Add(grid4);

      // The grids reach the manager in dock order, 1 to 4.
      propertyBoxManager = new VisPropertyBox.PropertyBoxManager(dockManager, grids);
      
    }

    private void StudioWindow_Closing(object sender, EventArgs e)
    {

      // With no application directory there is nowhere to save, so no prompt appears.
      if (VisEngine.ApplicationDirectory == "")
      {
        return;
      }

      MessageBoxResult ok = MessageBox.Show("Do you wish to save your current settings?", "Save settings?", MessageBoxButton.YesNo);

      if (ok == MessageBoxResult.Yes)
      {
        SaveSettings();
      }
    }

    private void SaveSettings()
    {
      StreamWriter writer;

      // Overwrites any earlier file with just a header naming the .vis form and the current time.
      writer = new StreamWriter(VisEngine.ApplicationDirectory + "\\" + VisTool.Parser.frmName+".vism_TEST");
      writer.WriteLine("' Settings saved for \"" + VisTool.Parser.frmName + ".vis\"\n' " + DateTime.Now);
      writer.Close();
      using (StreamWriter sw = File.AppendText(VisEngine.ApplicationDirectory + "\\" + VisTool.Parser.frmName + ".vism_TEST"))
      {

      }

    }

    private void MapFileOpened(object sender, EventArgs e)
    {
      // Setting these text boxes raises their TextChanged handlers, which parse the text and write
      // it back to VisEngine; setting IsChecked does not raise Click.
      simulatedDateTextbox.Text = SystemMethods.Now().ToString();
      LimitedRowsCB.IsChecked = VisEngine.LimitedRows;
      simulatedTimeCB.IsChecked = VisEngine.simulatedTime;
      simulatedUpdateCB.IsChecked =VisEngine.simulatedUpdate;
      // Commas become dots so the en-AU parse in dayIncrementTextboxTexChanged can read the value,
      // e.g. "0,5" is shown as "0.5".
      dayIncrementTextbox.Text = VisEngine.simulatedTimeIncrement.ToString().Replace(",",".");
      MaxRows.Text = VisEngine.MaxRows.ToString();
    }

    private void StudioWindowLoaded(object sender, RoutedEventArgs e)
    {
      // This is the same file that StudioWindowClosing writes; if it is absent, the XAML layout
      // stays.
      string filename = VisEngine.CurrentDirectory + "\\WindowPositions.xml";
      if (File.Exists(filename))
      {
        dockManager.RestoreLayout(filename);
      }

    }

    private void StudioWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // All files are saved and the grids closed before the layout is written.
      controller.SaveAll(true);

      string filename = VisEngine.CurrentDirectory + "\\WindowPositions.xml";
      propertyBoxManager.CloseGrids();

      dockManager.SaveLayout(filename);
    }

    private void LimitedRowsClick(object sender, RoutedEventArgs e)
    {
      VisEngine.LimitedRows = LimitedRowsCB.IsChecked.Value;
    }

    private void SimulatedTimeCBClick(object sender, RoutedEventArgs e)
    {
      VisEngine.simulatedTime = simulatedTimeCB.IsChecked.Value;
    }


    private void MaxRowsTextChanged(object sender, RoutedEventArgs e)
    {
      int num;
      // Text that is not a whole integer, such as "12a" or "", leaves MaxRows unchanged.
      if (Int32.TryParse(MaxRows.Text.Trim(), out num))
      {
        VisEngine.MaxRows = num;
      }
    }

    private void simulatedDateTextboxTextChanged(object sender, RoutedEventArgs e)
    {
      DateTime result;
      // Parsed with the current culture; text that cannot be parsed keeps the previous simulated
      // time.
      if (DateTime.TryParse(simulatedDateTextbox.Text.Trim(), out result))
      {
        VisEngine.simulatedDateTime = result;
      }

    }

    private void simulatedUpdateCBClick(object sender, RoutedEventArgs e)
    {
      VisEngine.simulatedUpdate = simulatedUpdateCB.IsChecked.Value;
    }

    private void dayIncrementTextboxTexChanged(object sender, RoutedEventArgs e)
    {
      try
      {
        // en-AU reads '.' as the decimal point and ',' as a group separator, so "1.5" gives 1.5
        // and "1,5" gives 15.
        VisEngine.simulatedTimeIncrement = Double.Parse(dayIncrementTextbox.Text.Trim(), new System.Globalization.CultureInfo("en-AU"));

      }
      catch (Exception)
      {
        // Empty or unparsable text sets the increment to 0.
        VisEngine.simulatedTimeIncrement = 0;
      }

    }

    private void SuggestionClick(object sender, RoutedEventArgs e)
    {
      if (helpCB.IsChecked.Value)
      {
        SuggestHelp = true;
      }
      else
      {
        SuggestHelp = false;
      }
    }
    private void AutoRefreshClick(object sender, RoutedEventArgs e)
    {
      if (refreshCB.IsChecked.Value)
      {
        Refresh = true;
      }
      else
      {
        Refresh = false;
      }
    }


    private void FileMenuItemClick(object sender, RoutedEventArgs e)
    {
      if (sender.Equals(saveCurrentMI))
      {
        VisPropertyBox.StudioGrid studioGrid= VisPropertyBox.PropertyBoxManager.SelectedStudioGrid;
        // With no grid selected the template is null, and only the warning is shown.
        Template formTemplate = studioGrid == null ? null : studioGrid.Grid.Tpl;
        
        if (formTemplate != null)
        {
          // Saves the form template that owns the selected template, not only the selected
          // template itself.
          controller.SaveFile(formTemplate.FormTpl, false);
        }
        else
        {
          MessageBox.Show("No formtemplate is selected","Warning");
        }

      }

      if (sender.Equals(saveAllMI))
      {
        controller.SaveAll(false);
      }

      if (sender.Equals(exitMI))
      {
        System.Windows.Application.Current.Shutdown();
      }

    }

    private void ViewMenuItemClick(object sender, RoutedEventArgs e)
    {
      if (sender.Equals(explorerMenuItem))
      {
        explorerContent.Show(dockManager);
      }

      if (sender.Equals(toolboxMenuItem))
      {
        toolboxContent.Show(dockManager);
      }

      if (sender.Equals(datamapMenuItem))
      {
        datamapContent.Show(dockManager);
      }
      if (sender.Equals(errorListMenuItem))
      {
        errorListContent.Show(dockManager);
      }

      if (sender.Equals(propertyGridMenuItem))
      {
        // Only the first property grid is reopened from this item.
        dockContent1.Show(dockManager);
      }

      if (sender.Equals(defaultMenuItem))
      {
        // Uses a separate default layout file; if it is missing, the current layout stays.
        string filename = VisEngine.CurrentDirectory + "\\DefaultWindowPositions.xml";
        if (File.Exists(filename))
        {
          dockManager.RestoreLayout(filename);
        }
      }

    }

    private void UpdateDesignSelection(object sender, EventArgs e)
    {
      // Indexes 0 to 3 map to view, design, edit and context mode; any other index, such as -1,
      // leaves the mode unchanged.
      if (interactionCombo.SelectedIndex == 0)
      {
        VisEngine.InteractionMode = VisEngine.interactionMode.viewmode;
        // Only view mode also clears every selection box.
        VisDesigner.SelectionBox.DeleteAll();
      }
      else if (interactionCombo.SelectedIndex == 1)
      {
        VisEngine.InteractionMode = VisEngine.interactionMode.designmode;
      }
      else if (interactionCombo.SelectedIndex == 2)
      {
        VisEngine.InteractionMode = VisEngine.interactionMode.editmode;
      }
      else if (interactionCombo.SelectedIndex == 3)
      {
        VisEngine.InteractionMode = VisEngine.interactionMode.contextmode;
      }
    }


    private void RefreshClick(object sender, RoutedEventArgs e)
    {
      SystemMethods.Refresh();
    }

    private void RequeryClick(object sender, RoutedEventArgs e)
    {
      // Unlike RefreshClick, this passes the Requery state to a master refresh.
      VisEngine.MasterRefresh(Parser.RuntimeState.Requery);
    }


  } // End class StudioWindow
} // End namespace
