/*
 * Renders the tables of the first loaded datamap as movable, resizable boxes on a WPF canvas,
 * joined by curved lines with end markers for each relation, and saves or restores the box layout
 * in a text file. CreateEntities builds the BoxEntity and Relation lists from
 * VisTool.VisEngine.DataMaps[0]. DrawEverything then clears the canvas and rebuilds every shape
 * from those lists, so each interaction edits BoxEntity values and redraws rather than moving
 * existing visuals. The box mouse handlers share selectedBox, isDragging, isResizing and
 * relativeControlPosition: a left press chooses drag or resize, canvas mouse moves apply it, and
 * button-up ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace WinStudio.VisDatamap
{
    public partial class VisualDatamapUC : UserControl
    {

        #region resizestuff
        /// <summary>
        /// Which edge or corner of a box is being resized. No (0) means the press or hover is not
        /// within the 6-pixel margin of any edge, so a press starts a drag instead.
        /// </summary>
        public enum resizing { No=0, N, NE, E, SE, S, SW, W, NW }
        /// <summary>
        /// Set by any drag, resize or expand toggle that changes a box. The shutdown handler only
        /// offers to save when it is true.
        /// </summary>
        private bool LayoutChanged = false;

        /// <summary>
        /// Snapshot taken when a box is pressed: the resize direction, the box's size and edges at
        /// that moment, and the press point. Later mouse positions are measured against these
        /// values.
        /// </summary>
        private class resizeStruct
        {
            /// <summary>
            /// Resizedirection
            /// </summary>
            public resizing resize_dir;
            /// <summary>
            /// The current width of a BoxEntity on the canvas
            /// </summary>
            public int curr_width;
            /// <summary>
            /// The current height of a BoxEntity on the canvas
            /// </summary>
            public int curr_height;
            /// <summary>
            /// The minimum width of a BoxEntity
            /// </summary>
            public int min_width;
            /// <summary>
            /// The minimum height of a BoxEntity
            /// </summary>
            public int min_height;
            /// <summary>
            /// Top
            /// </summary>
            public int top;
            /// <summary>
            /// Bottom
            /// </summary>
            public int bottom;
            /// <summary>
            /// Left
            /// </summary>
            public int left;
            /// <summary>
            /// Right
            /// </summary>
            public int right;
            /// <summary>
            /// Point where user clicked
            /// </summary>
            public Point resizePoint;

            /// <summary>
            /// Defaults are no direction, zero size and edges, and a press point of (-1, -1).
            /// </summary>
            public resizeStruct()
            {
                resize_dir = resizing.No;
                curr_width = 0;
                curr_height = 0;
                min_width = 150;
                min_height = 20;
                top = 0;
                bottom = 0;
                left = 0;
                right = 0;
                resizePoint = new Point(-1, -1);
            }
            public resizeStruct(resizing _resize_dir, int _curr_width, int _curr_height, int _min_width, int _min_height, int _top, int _bottom, int _left, int _right, Point _resizePoint)
            {
                resize_dir = _resize_dir;
                curr_width = _curr_width;
                curr_height = _curr_height;
                min_width = _min_width;
                min_height = _min_height;
                top = _top;
                bottom = _bottom;
                left = _left;
                right = _right;
                resizePoint = _resizePoint;
            }
        }
        #endregion

        /// <summary>
        /// Boxes and relations built by CreateEntities. DrawEverything reads only these lists, so
        /// any change to the map must be made here and then redrawn.
        /// </summary>
        private List<BoxEntity> entities = new List<BoxEntity>();
        private List<Relation> relations = new List<Relation>();
        private List<RelationSelector> relationSelectors = new List<RelationSelector>();
        /// <summary>
        /// Maps a table name (the Border's Uid) to its BoxEntity. It is cleared and refilled on
        /// every DrawEverything, and the mouse handlers look up the pressed box here through
        /// selectedBox.
        /// </summary>
        private Dictionary<string, BoxEntity> borderDictionary = new Dictionary<string, BoxEntity>();

        /// <summary>
        /// Null, or a direction of No, means no resize is in progress. Set by
        /// BorderMouseLeftButtonDown and cleared on mouse up or an expand click.
        /// </summary>
        private resizeStruct isResizing;
        /// <summary>
        /// Lower limits applied while resizing in CanvasMouseMove. A resize that would go below
        /// them is refused on the north and west edges and clamped on the south and east edges.
        /// </summary>
        private int BE_MinHeight = 22;
        private int BE_MinWidth = 40;
        /// <summary>
        /// Offset of the mouse inside the pressed box's Border. It is kept during a drag so the
        /// grab point stays fixed under the cursor.
        /// </summary>
        private Point relativeControlPosition;
        bool isDragging;
        /// <summary>
        /// Table name of the box under the last left press. Cleared whenever the mouse moves with
        /// the left button up.
        /// </summary>
        private string selectedBox;
        /// <summary>
        /// Relation drawn in connectorColor_selected. It is matched by its Source and Sink boxes,
        /// not by the Relation instance.
        /// </summary>
        private Relation selectedRelation;
        private Color connectorColor = Colors.Black;
        private Color connectorColor_selected = Colors.Tomato;
        private Brush connectorBrush = Brushes.Black;
        private Brush boxBrush = Brushes.Ivory;
        private Brush boxBorderBrush = Brushes.DarkRed;
        private int connectorThickness = 2;
        private Thickness boxBorderThickness = new Thickness(1.0);
        /// <summary>
        /// Diameter in pixels of the filled circle that marks a 'one' end of a relation. Half of it
        /// is also the distance a line's end is moved out from a 'one' connection point.
        /// </summary>
        private int circleSize = 8;

        /// <summary>
        /// Mouse move and button-up are handled on the whole control, so a drag or resize continues
        /// while the cursor is off the box. The MapFileOpened subscription makes every opened map
        /// rebuild this view.
        /// </summary>
        public VisualDatamapUC()
        {
            InitializeComponent();

            this.MouseMove += new MouseEventHandler(CanvasMouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(CanvasMouseUp);
            OpenFileCommand.MapFileOpened += new EventHandler(RenameFileOpened);
            selectedRelation = null;
            
            this.Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);
        }
        /// <summary>
        /// On application shutdown, offers to save the layout, but only when a map directory is set
        /// and a box was moved, resized or toggled. Answering Yes writes it through
        /// SaveOrRetrieveSetup(2).
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (VisTool.VisEngine.ApplicationDirectory == "" || !LayoutChanged) return;
            MessageBoxResult result = MessageBox.Show("Do you want to save the current datamap layout?", "Save datamap layout?", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                SaveOrRetrieveSetup(2);
            }
        }
        // When a .vis file is opened, automatically create the boxentities, draw the datamap and retrieve the saved layout.
        private void RenameFileOpened(object sender, EventArgs e)
        {
            // Boxes must exist before drawing. Retrieving last lets the saved positions replace
            // the default grid, and SaveOrRetrieveSetup then redraws.
            CreateEntities();
            DrawEverything();
            SaveOrRetrieveSetup(1);
        }

        /// <summary>
        /// Sizes the control to a square whose side is 150 times the square root of the table
        /// count, e.g. 16 tables give 600 by 600, and makes that the minimum size too.
        /// </summary>
        private void SetCanvasSizeStandard()
        {
            double standardBE_amount = 150;
            double standarArea = standardBE_amount*Math.Sqrt((double)VisTool.VisEngine.DataMaps[0].getTableNames().Count);
            Width = standarArea;
            Height = standarArea;
            MinHeight = standarArea;
            MinWidth = standarArea;
        }

        /// <summary>
        /// Create BoxEntities based on VisTool datamap
        /// </summary>
        public void CreateEntities()
        {
            // All three collections are emptied first, so a call with no datamap or no table names
            // leaves an empty view rather than the previous map.
            entities.Clear();
            relations.Clear();
            borderDictionary.Clear();
            // Holds every box by table name until the relation pass, which needs to find any
            // table's box, including tables later in the list. A duplicate table name makes Add
            // throw.
            Dictionary<string, BoxEntity> tempDict = new Dictionary<string, BoxEntity>();
            if (VisTool.VisEngine.DataMaps[0] == null) return;
            List<string> tableNames = VisTool.VisEngine.DataMaps[0].getTableNames();

            if (tableNames == null) return;

            // Row width limit for the default grid: 200 times the square root of the table count,
            // minus 150. With 9 tables the limit is 450, so left goes 5, 205, 405, then 605 wraps,
            // giving three boxes per row.
            int height_counter = (int)(200*Math.Sqrt((double)VisTool.VisEngine.DataMaps[0].getTableNames().Count)) - 150;
            int left_counter = 5;
            int top_counter = 0;
            foreach (string tableName in tableNames)
            {
                // The primary key name must be in PKList for every table, or the indexer throws.
                // Every other column of the table goes into FKeys.
                string PK_Name = VisTool.DataMap.PKList[tableName];
                List<string> FKeys = new List<string>();
                foreach (var pair in VisTool.VisEngine.DataMaps[0].Tables[tableName].Columns)
                {
                    if (pair.Key != PK_Name) FKeys.Add(pair.Key);
                }
                // Grows by 20 per non-key column from a base of 45, e.g. three columns give 105.
                // It is passed as the sixth constructor argument, after the fixed 150.
                int Width = FKeys.Count * 20 + 45;
                int Height = 30;
                BoxEntity boxEntity = new BoxEntity(tableName, PK_Name, left_counter, 5 + top_counter*100, 150, Width, Height, FKeys);
                tempDict.Add(boxEntity.Name, boxEntity);
                // Boxes are placed 200 pixels apart across and 100 pixels apart down, starting at
                // (5, 5).
                left_counter += 200;
                if (left_counter > height_counter)
                {
                    left_counter = 5;
                    top_counter++;
                }
            }

            // Checks every ordered pair of tables, including a table with itself. Only the first
            // Relationship returned for a pair becomes a Relation, typed by its Cardinality;
            // unrecognised cardinalities become RelationType.unknown.
            foreach (string boxname in tableNames)
            {
                BoxEntity boxEntity = tempDict[boxname];
                foreach (string key in tableNames)
                {
                    // For a pair that has relations, GetRelations is called twice: once for the
                    // count and once to take the first entry.
                    if (VisTool.VisEngine.DataMaps[0].GetRelations(boxname, key).Count > 0)
                    {
                        VisTool.Relationship rel = VisTool.VisEngine.DataMaps[0].GetRelations(boxname, key)[0];
                        BoxEntity sinkEntity = tempDict[key];
                        if (rel.Cardinality == VisTool.CardinalityType.oneToMany)
                        {
                            // Each Relation gets the other table's box first and the current
                            // table's box second.
                            Relation orel = new Relation(sinkEntity, boxEntity, RelationType.onemany);
                            relations.Add(orel);
                        }
                        else if (rel.Cardinality == VisTool.CardinalityType.manyToOne)
                        {
                            Relation mrel = new Relation(sinkEntity, boxEntity, RelationType.manyone);
                            relations.Add(mrel);
                        }
                        else if (rel.Cardinality == VisTool.CardinalityType.oneToOne)
                        {
                            Relation orel = new Relation(sinkEntity, boxEntity, RelationType.oneone);
                            relations.Add(orel);
                        }
                        else if (rel.Cardinality == VisTool.CardinalityType.manyToMany)
                        {
                            Relation mrel = new Relation(sinkEntity, boxEntity, RelationType.manymany);
                            relations.Add(mrel);
                        }
                        else
                        {
                            Relation urel = new Relation(sinkEntity, boxEntity, RelationType.unknown);
                            relations.Add(urel);
                        }
                    }
                }
                // The entities list keeps the order of tableNames.
                entities.Add(boxEntity);
            }

            // Removes duplicates as judged by Relation.Equals. An entry is dropped while an equal
            // one exists later in the list, so the last of each equal group survives. The index
            // only advances when nothing is removed, since RemoveAt shifts the next entry into
            // slot i.
            for (int i = 0; i < relations.Count; )
            {
                bool found = false;
                for (int j = i + 1; j < relations.Count; j++)
                {
                    if (relations[i].Equals(relations[j]))
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    relations.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Creates one RelationSelector per remaining relation, at (0, 0) and marked as not the
            // source.
            foreach (Relation rel in relations)
            {
                RelationSelector rs = new RelationSelector(rel, new Point(0, 0), false, this);
                relationSelectors.Add(rs);                
            }
        }
        
        /// <summary>
        /// Draws all the BoxEntities on the canvas
        /// </summary>
        public void DrawEverything()
        {
            // The canvas is rebuilt from scratch on every call. borderDictionary must be emptied
            // too, because DrawBoxEntity adds each name again and a leftover key would make Add
            // throw.
            designerCanvas.Children.Clear();
            borderDictionary.Clear();
            // Connection points are prepared before any relation is drawn. Drawing each relation
            // removes the points it used from both boxes' ConnectionPoints lists, so the next
            // relation on the same box takes different points.
            foreach (BoxEntity box in entities)
            {
                box.MakeConnectionPoints();
            }

            // Relations go onto the canvas before the boxes, so the boxes, added later, sit above
            // the lines and markers.
            foreach (Relation rel in relations)
            {
                DrawClosestConnectionWithConnectionPoints(rel);
            }

            foreach (BoxEntity box in entities)
            {
                DrawBoxEntity(box);
            }

        }

        /// <summary>
        /// On right mouseclick on the canvas the user should be able to save/read datamap layout -- if applicable.
        /// </summary>
        public void RightClickOnCanvas(object sender, MouseButtonEventArgs e)
        {
            if (VisTool.VisEngine.ApplicationDirectory == "") return; // datamap layout has not been opened yet. cannot save / retrieve
            // The menu is a Windows Forms ListView hosted in a ToolStripDropDown. OneClick
            // activation makes a single click raise ItemActivate, which runs the chosen action and
            // closes the popup.
            System.Windows.Forms.ListView setup_listView = new System.Windows.Forms.ListView();
            setup_listView.Items.Add("Save setup");
            setup_listView.Items.Add("Retrieve setup");
            setup_listView.Items.Add("Cancel");
            setup_listView.MultiSelect = false;
            setup_listView.Height = 48;
            setup_listView.View = System.Windows.Forms.View.SmallIcon;
            setup_listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            setup_listView.ItemActivate += new EventHandler(setup_listView_ItemActivate);
            System.Windows.Forms.ToolStripDropDown popUpWindow = new System.Windows.Forms.ToolStripDropDown();
            popUpWindow.ImageScalingSize = new System.Drawing.Size(0, 0);
            popUpWindow.ShowItemToolTips = true;
            popUpWindow.AutoSize = false;
            popUpWindow.Margin = System.Windows.Forms.Padding.Empty;
            popUpWindow.Padding = System.Windows.Forms.Padding.Empty;
            // The host, drop-down and list share one size with no margins or padding, so the popup
            // is exactly the list. The tooltip on the host explains the two actions.
            System.Windows.Forms.ToolStripControlHost host = new System.Windows.Forms.ToolStripControlHost(setup_listView);
            host.Margin = System.Windows.Forms.Padding.Empty;
            host.Padding = System.Windows.Forms.Padding.Empty;
            host.AutoSize = false;
            host.Size = setup_listView.Size;
            host.ToolTipText = "\"Save setup\" saves the current positions and sizes of \nthe tables (the boxes representing database tables) for \n recreating of this setup in another session of Vistool.\n\n\"Retrieve setup\" loads the setup that was previously saved \nfor this datamap, and repositions and resizes the boxes.";
            popUpWindow.Size = setup_listView.Size;
            popUpWindow.Items.Add(host);
            // The popup opens at the mouse position converted to screen coordinates, since
            // ToolStripDropDown.Show takes screen pixels.
            System.Windows.Point mousePoint = PointToScreen(Mouse.GetPosition(this));
            popUpWindow.Show((int)mousePoint.X, (int)mousePoint.Y);
        }

        public void setup_listView_ItemActivate(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView setup_listView = sender as System.Windows.Forms.ListView;
            // ListViewItem.ToString returns "ListViewItem: {text}". The Substring drops the
            // 15-character prefix and the closing brace, leaving e.g. "Save setup". Cancel matches
            // neither branch and only closes the popup.
            string selection = setup_listView.SelectedItems[0].ToString();
            selection = selection.Substring(15, selection.Length - 16);
            if (selection.Equals("Save setup"))
            {
                SaveOrRetrieveSetup(2);
            }
            else if (selection.Equals("Retrieve setup"))
            {
                SaveOrRetrieveSetup(1);
            }
            // The drop-down hosting the list is closed after any choice.
            System.Windows.Forms.ToolStripDropDown parent = setup_listView.Parent as System.Windows.Forms.ToolStripDropDown;
            parent.Close();
        }

        /// <summary>
        /// Used for both saving and retrieving datamap layout.
        ///  
        /// </summary>
        /// <param name="result">1 = retrieve, 2=save.</param>
        public void SaveOrRetrieveSetup(int result)
        {
            // The layout file is ApplicationDirectory\name.visER, where name is Parser.frmName or,
            // when that is null, VisEngine.startUpForm. Reading uses the same rule, so a layout is
            // found again only under the same name.
            if (result == 2)
            {
                string name;
                if (VisTool.Parser.frmName == null) name=VisTool.VisEngine.startUpForm;
                else name = VisTool.Parser.frmName;
                if (name == null)
                {
                    Console.WriteLine("Could not save datamap layout, because neither VisEngine.startUpForm or Parser.frmName was set");
                }

                // Creating the StreamWriter on the path replaces any earlier file. It writes only
                // the two header lines, which start with an apostrophe so ReadvisER skips them,
                // and is closed before the file is reopened for appending.
                StreamWriter stream = new StreamWriter(VisTool.VisEngine.ApplicationDirectory + @"\" + name + ".visER");
                stream.WriteLine("' Positioning and sizing of boxentities for \"" + name + ".vis\"\n' Created " + DateTime.Now);
                stream.Close();
                // Appends one block per box after a dashed separator line. Dashed lines are also
                // skipped on reading.
                using (StreamWriter writer = File.AppendText(VisTool.VisEngine.ApplicationDirectory + @"\" + name + ".visER"))
                {
                    writer.WriteLine("-------------------------------------------------");
                    foreach (BoxEntity box in entities)
                    {
                        writeBoxEntity(box, writer);
                    }
                    writer.Close();
                }
            }
            else if(result==1)
            {
                string name;
                // Any failure while opening or reading, such as a missing file, is caught and only
                // written to the console, leaving the current layout as it was.
                try
                {
                    if (VisTool.Parser.frmName == null) name = VisTool.VisEngine.startUpForm;
                    else name = VisTool.Parser.frmName;

                    if (name == null)
                    {
                        Console.WriteLine("Could not load file datamap layout, because neither VisEngine.startUpForm or Parser.frmName was");
                    }
                    // ReadvisER updates the existing BoxEntity objects in place, so DrawEverything
                    // must follow for the new positions and sizes to appear.
                    using (StreamReader reader = new StreamReader(VisTool.VisEngine.ApplicationDirectory + @"\" + name + ".visER"))
                    {
                        ReadvisER(reader);
                        DrawEverything();
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("User tried to access a file that does not exist: "+VisTool.VisEngine.ApplicationDirectory + @"\" + VisTool.Parser.frmName+".visER");
                }

                
            }
        }

        #region visER_stuff // Used for saving and restoring the layout of the datamap
        /// <summary>
        /// Writes one block of "Key: value" lines in the format ReadvisER parses, ending with a
        /// dashed separator. The keys must match the case labels there.
        /// </summary>
        private void writeBoxEntity(BoxEntity box, StreamWriter stream)
        {
            stream.WriteLine("BoxEntity: " + box.Name);
            stream.WriteLine("Top: " + box.Top);
            stream.WriteLine("Left: " + box.Left);
            stream.WriteLine("Width: " + box.Width);
            stream.WriteLine("Height: " + box.Height);
            stream.WriteLine("fieldsVisible: " + box.FieldsVisible);
            stream.WriteLine("height_expanded: " + box.height_expanded);
            stream.WriteLine("height_collapsed: " + box.height_collapsed);
            stream.WriteLine("-------------------------------------------------");
            stream.Flush();
        }

        /// <summary>
        /// Reads "Key: value" lines. A "BoxEntity" line selects the box with that name, and the
        /// following lines set that box's fields until the next "BoxEntity" line. A name matching
        /// no current table sets the selection to null, so its values are ignored rather than
        /// applied to another box.
        /// </summary>
        private void ReadvisER(StreamReader stream)
        {
            string line;
            BoxEntity boxEntity = null;
            // ToList copies the list but not the boxes. Each Find therefore returns the same
            // BoxEntity held in entities, and changes apply to it.
            List<BoxEntity> tempEntities = entities.ToList();
            while ((line = stream.ReadLine()) != null)
            {
                // Lines starting with '-' (separators) or an apostrophe (the header) are skipped.
                if (!line.StartsWith("-") && !line.StartsWith("'"))
                {
                    // For example, "Top: 120" splits into "Top" and "120". Unknown keys fall
                    // through to the default case.
                    string[] arr = line.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
                    // Each line is parsed on its own. A bad number, or a line with no value, logs
                    // an error and the rest of the file is still read.
                    try
                    {
                        switch (arr[0])
                        {
                            case "BoxEntity":
                                boxEntity = tempEntities.Find(i => i.Name == arr[1]);
                                break;
                            case "Top":
                                if (boxEntity != null) boxEntity.Top = int.Parse(arr[1]);
                                break;
                            case "Left":
                                if (boxEntity != null) boxEntity.Left = int.Parse(arr[1]);
                                break;
                            case "Width":
                                if (boxEntity != null) boxEntity.Width = int.Parse(arr[1]);
                                break;
                            case "Height":
                                if (boxEntity != null) boxEntity.Height = int.Parse(arr[1]);
                                break;
                            case "fieldsVisible":if (boxEntity != null) boxEntity.FieldsVisible = bool.Parse(arr[1]);
                                break;
                            case "height_expanded":if (boxEntity != null) boxEntity.height_expanded = int.Parse(arr[1]);
                                break;
                            case "height_collapsed":if (boxEntity != null) boxEntity.height_collapsed = int.Parse(arr[1]);
                                break;
                            default:
                                break;
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine("Something went wrong in ReadvisER() "+ex.ToString());
                    }
                }
            }
            stream.Close();
        }     
        #endregion


        #region BoxEntity_Stuff
        /// <summary>
        /// Toggles whether a box shows its key and field list, then redraws. Drag and resize state
        /// is cleared so the press does not go on to move or resize the box.
        /// </summary>
        public void ExpandButtonClicked(object sender, MouseButtonEventArgs e)
        {
            LayoutChanged = true;
            // Walks up from the clicked expand Image through the header StackPanel and the
            // contents panel to the box's Border, as built in DrawBoxEntity. Changing that nesting
            // breaks these casts.
            Border border = (Border)((Panel)((StackPanel)((Image)sender).Parent).Parent).Parent;
            string name = border.Uid;
            BoxEntity box = (BoxEntity)border.Tag;
            if (box == null)
            {
                MessageBox.Show("There is no BoxEntity with the name: " + name);
                return;
            }
            box.FieldsVisible = !box.FieldsVisible;
            // new DateTime() is DateTime.MinValue.
            box.last_clicked = new DateTime();
            isDragging = false;
            isResizing = null;
            DrawEverything();
            // Marking the event handled stops it bubbling to the Border's MouseLeftButtonDown,
            // which would otherwise select the box and start a drag or resize.
            e.Handled = true;
        }

        /// <summary>
        /// Shows a hand over the expand icon only while the left button is up, so it does not
        /// replace a resize or drag cursor.
        /// </summary>
        public void MouseEnterExpandButtonBoxEntity(object sender, EventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed) Cursor = Cursors.Hand;
        }
        public void MouseExitExpandButtonBoxEntity(object sender, EventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed) Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Applies the drag or resize chosen in BorderMouseLeftButtonDown while the left button is
        /// held, redrawing the whole canvas on each move. With the button up it forgets the
        /// selected box.
        /// </summary>
        private void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (selectedBox == null) return;
                else
                {
                    // selectedBox is a key written by DrawBoxEntity, so the dictionary must
                    // reflect the latest draw.
                    BoxEntity box = borderDictionary[selectedBox];
                    if ((isResizing == null || isResizing.resize_dir == resizing.No) && isDragging)
                    {
                        // A drag keeps the press offset. If the box was grabbed 20 pixels right of
                        // its left edge and the cursor is at x 300, Left becomes 280.
                        Point currentPosition = Mouse.GetPosition(designerCanvas);
                        if (box.Left != (int)currentPosition.X - (int)relativeControlPosition.X)
                        {
                            box.Left = (int)currentPosition.X - (int)relativeControlPosition.X; LayoutChanged = true;
                        }
                        if (box.Top != (int)currentPosition.Y - (int)relativeControlPosition.Y)
                        {
                            box.Top = (int)currentPosition.Y - (int)relativeControlPosition.Y; LayoutChanged = true;
                        }
                        DrawEverything();
                    }
                    else if (isResizing != null && isResizing.resize_dir != resizing.No)
                    {
                        // Resize positions are taken relative to the control and compared with the
                        // press point and size saved in isResizing, not with the previous move.
                        Point curr_pos = Mouse.GetPosition(this);
                        // North edges: the new height is the start height plus how far the cursor
                        // moved up, and the top follows the cursor. Starting at y 100 with height
                        // 30, a move to y 90 gives height 40 and Top 90. A result under
                        // BE_MinHeight is refused, leaving the box as it was.
                        if (isResizing.resize_dir == resizing.N || isResizing.resize_dir == resizing.NE || isResizing.resize_dir == resizing.NW)
                        {
                            int tempHeight = (int)isResizing.resizePoint.Y - (int)curr_pos.Y + isResizing.curr_height;
                            if (tempHeight >= BE_MinHeight)
                            {
                                if (box.Height != tempHeight)
                                {
                                    box.Height = tempHeight;
                                    box.Top = (int)curr_pos.Y; LayoutChanged = true;
                                }
                            }
                        }
                        // South edges: height grows with downward movement and is clamped to
                        // BE_MinHeight. The top stays put.
                        if (isResizing.resize_dir == resizing.S || isResizing.resize_dir == resizing.SE || isResizing.resize_dir == resizing.SW)
                        {
                            int tempHeight = (int)curr_pos.Y - (int)isResizing.resizePoint.Y + isResizing.curr_height;
                            tempHeight = (tempHeight < BE_MinHeight) ? BE_MinHeight : tempHeight;
                            if (box.Height != tempHeight) { box.Height = tempHeight; LayoutChanged = true; }
                        }
                        // West edges mirror the north case on x. Width grows as the cursor moves
                        // left, Left follows the cursor, and widths under BE_MinWidth are refused.
                        if (isResizing.resize_dir == resizing.W || isResizing.resize_dir == resizing.SW || isResizing.resize_dir == resizing.NW)
                        {
                            int tempWidth = (int)isResizing.resizePoint.X - (int)curr_pos.X + isResizing.curr_width;
                            if (tempWidth >= BE_MinWidth)
                            {
                                if (box.Width != tempWidth) { box.Width = tempWidth; box.Left = (int)curr_pos.X;LayoutChanged = true;}
                            }
                        }
                        // East edges mirror the south case: width follows the cursor to the right
                        // and is clamped to BE_MinWidth. For corners, both the vertical and the
                        // horizontal block run.
                        if (isResizing.resize_dir == resizing.E || isResizing.resize_dir == resizing.SE || isResizing.resize_dir == resizing.NE)
                        {
                            int tempWidth = (int)curr_pos.X - (int)isResizing.resizePoint.X + isResizing.curr_width;
                            tempWidth = (tempWidth < BE_MinWidth) ? BE_MinWidth : tempWidth;
                            if (box.Width != tempWidth) { box.Width = tempWidth; LayoutChanged = true;}

                        }
                        // The new height is stored as the expanded or the collapsed height,
                        // depending on which state the box is in.
                        if (box.FieldsVisible) box.height_expanded = box.Height; else box.height_collapsed = box.Height;


                        DrawEverything();
                    }
                }
            }
            else selectedBox = null;
        }

        /// <summary>
        /// Ends any drag or resize when the left button is released anywhere over the control,
        /// after a final redraw.
        /// </summary>
        public void CanvasMouseUp(object sender, MouseEventArgs e)
        {
            DrawEverything();
            isResizing = null;
            isDragging = false;
        }

        /// <summary>
        /// Restores the arrow when leaving a box, unless a button is held during a drag or resize.
        /// </summary>
        private void BorderMouseHoverExit(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed) Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets the resize cursor while hovering within 6 pixels of a box edge, using the same edge
        /// test as BorderMouseLeftButtonDown. It does nothing during a drag or resize, so the
        /// cursor chosen on press stays.
        /// </summary>
        private void BorderMouseHoverMargin(object sender, MouseEventArgs e)
        {
            if (isResizing != null || isDragging) return;
            Border border = (Border)sender;
            BoxEntity box = (BoxEntity)border.Tag;
            Point curr_pos = Mouse.GetPosition(this);

            resizeStruct curr_resize = new resizeStruct();
            curr_resize.top = box.Top;
            curr_resize.left = box.Left;
            curr_resize.right = box.Left + box.Width;
            curr_resize.bottom = box.Top + box.Height;
            int hoverMargin = 6;
            // The checks run in order: north, then south, which wins if both are within reach,
            // then west and east, each turning a north or south match into the matching corner.
            // East is checked last, so it wins over west. With Top 100 and Left 50, a cursor at
            // (52, 103) gives N and then NW.
            if (Math.Abs(curr_pos.Y - curr_resize.top) < hoverMargin) curr_resize.resize_dir = resizing.N;
            if (Math.Abs(curr_pos.Y - curr_resize.bottom) < hoverMargin) curr_resize.resize_dir = resizing.S;
            if (Math.Abs(curr_pos.X - curr_resize.left) < hoverMargin) curr_resize.resize_dir = (curr_resize.resize_dir == resizing.N ? resizing.NW : curr_resize.resize_dir == resizing.S ? resizing.SW : resizing.W);
            if (Math.Abs(curr_pos.X - curr_resize.right) < hoverMargin) curr_resize.resize_dir = (curr_resize.resize_dir == resizing.N ? resizing.NE : curr_resize.resize_dir == resizing.S ? resizing.SE : resizing.E);

            if (curr_resize.resize_dir == resizing.N || curr_resize.resize_dir == resizing.S)
            {
                this.Cursor = Cursors.SizeNS;
            }
            else if (curr_resize.resize_dir == resizing.W || curr_resize.resize_dir == resizing.E)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if (curr_resize.resize_dir == resizing.NW || curr_resize.resize_dir == resizing.SE)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if (curr_resize.resize_dir == resizing.NE || curr_resize.resize_dir == resizing.SW)
            {
                this.Cursor = Cursors.SizeNESW;
            }
            else if (Mouse.LeftButton != MouseButtonState.Pressed && Cursor!=Cursors.Hand) Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts a resize when the press is within 6 pixels of an edge or corner, otherwise a
        /// drag. It records the box, its size and edges, and the press point for CanvasMouseMove.
        /// </summary>
        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            BoxEntity box = (BoxEntity)border.Tag;
            Point curr_pos = Mouse.GetPosition(this);
            // The Border's Uid is the table name, which is the key into borderDictionary.
            selectedBox = border.Uid;
            resizeStruct curr_resize = new resizeStruct();
            curr_resize.resizePoint = curr_pos;
            curr_resize.curr_height = box.Height;
            curr_resize.curr_width = box.Width;
            curr_resize.min_height = 30;
            curr_resize.min_width = 150;
            curr_resize.top = box.Top;
            curr_resize.left = box.Left;
            curr_resize.right = box.Left + box.Width;
            curr_resize.bottom = box.Top + box.Height;
            int hoverMargin = 6;
            if (Math.Abs(curr_pos.Y - curr_resize.top) < hoverMargin) curr_resize.resize_dir = resizing.N;
            if (Math.Abs(curr_pos.Y - curr_resize.bottom) < hoverMargin) curr_resize.resize_dir = resizing.S;
            if (Math.Abs(curr_pos.X - curr_resize.left) < hoverMargin) curr_resize.resize_dir = (curr_resize.resize_dir == resizing.N ? resizing.NW : curr_resize.resize_dir == resizing.S ? resizing.SW : resizing.W);
            if (Math.Abs(curr_pos.X - curr_resize.right) < hoverMargin) curr_resize.resize_dir = (curr_resize.resize_dir == resizing.N ? resizing.NE : curr_resize.resize_dir == resizing.S ? resizing.SE : resizing.E);

            // After a press, either a resize or a drag is set up. isResizing is set only for an
            // edge press, and isDragging only when isResizing is null.
            if (curr_resize.resize_dir != resizing.No) 
                isResizing = curr_resize;
            else
            {
                isResizing = null;
                isDragging = true;
            }

            if (curr_resize.resize_dir == resizing.N || curr_resize.resize_dir == resizing.S)
            {
                this.Cursor = Cursors.SizeNS;
            }
            else if (curr_resize.resize_dir == resizing.W || curr_resize.resize_dir == resizing.E)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if (curr_resize.resize_dir == resizing.NW || curr_resize.resize_dir == resizing.SE)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if (curr_resize.resize_dir == resizing.NE || curr_resize.resize_dir == resizing.SW)
            {
                this.Cursor = Cursors.SizeNESW;
            }
            else
            {
                // Only a drag needs the offset of the press inside the Border.
                relativeControlPosition = Mouse.GetPosition(border);
            }

            ((BoxEntity)((Border)sender).Tag).MouseDoubleClick(DateTime.Now);
			
        }

        /// <summary>
        /// Ends a drag on a box, resets the cursor, saves the final height under the box's current
        /// expand state and redraws. A release with no pressed box does nothing.
        /// </summary>
        private void BorderMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectedBox == null) return;
            isDragging = false;
            Cursor = Cursors.Arrow;
            this.Cursor = Cursors.Arrow;
            BoxEntity box = borderDictionary[selectedBox];
            if (box.FieldsVisible) box.height_expanded = box.Height; else box.height_collapsed = box.Height;
            DrawEverything();
        }

        /// <summary>
        /// Builds one Border for a box at its Left and Top. It holds a header with the expand icon
        /// and bold table name and, when fields are shown, a body listing the primary key and then
        /// each field. The Border's Tag is the BoxEntity, which the mouse handlers read back.
        /// </summary>
        public void DrawBoxEntity(BoxEntity boxEntity)
        {
            Border border = new Border
            {
                Uid = boxEntity.Name,
                Width = boxEntity.Width,
                Height = boxEntity.Height,
                Background = boxBrush,
                CornerRadius = new CornerRadius(0),
                BorderBrush = boxBorderBrush,
                BorderThickness = boxBorderThickness,
                Tag = boxEntity
            };

            StackPanel borderContents = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0),
                Orientation = Orientation.Vertical,
            };

            StackPanel Header = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0),
                Orientation = Orientation.Horizontal,
            };

            Label nameLabel = new Label()
            {
                Content = boxEntity.Name,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            StackPanel Body = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(0)
            };

            // The icon shows collapse while the fields are visible and expand while they are
            // hidden.
            ImageSource src = (boxEntity.FieldsVisible) ? Properties.Resources.treeview_collapse.GetImage() : Properties.Resources.treeview_expand.GetImage();
            Image expand = new Image() { Stretch = Stretch.None, Width = 16, Height = 16, Margin = new Thickness(2), Source = src };
            expand.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandButtonClicked);
            expand.MouseEnter += new MouseEventHandler(MouseEnterExpandButtonBoxEntity);
            expand.MouseLeave += new MouseEventHandler(MouseExitExpandButtonBoxEntity);
            // Each redraw makes new Borders and attaches new handlers. The old Borders were
            // already removed along with the canvas children.
            border.MouseLeftButtonDown += new MouseButtonEventHandler(BorderMouseLeftButtonDown);

            border.MouseUp += new MouseButtonEventHandler(BorderMouseButtonUp);
            border.MouseMove += new MouseEventHandler(BorderMouseHoverMargin);
            border.MouseLeave += new MouseEventHandler(BorderMouseHoverExit);
            // At 0.9 opacity, lines drawn earlier underneath a box stay faintly visible.
            border.Opacity = 0.9;
            border.Child = borderContents;
            Header.Children.Add(expand);
            Header.Children.Add(nameLabel);
            borderContents.Children.Add(Header);
            borderContents.Children.Add(Body);
            // The table name is kept in Border.Uid, which accepts any string, because Border.Name
            // must be a valid XAML name.
            borderDictionary.Add(border.Uid, boxEntity);

            if (boxEntity.fieldsVisible)
            {
                Label primaryKey = new Label() { Padding = new Thickness(0), Margin = new Thickness(2), Content = boxEntity.PrimaryKey};
                Body.Children.Add(primaryKey);
                foreach (string field in boxEntity.Fields)
                {
                    Label Fname = new Label() { Padding = new Thickness(0), Margin = new Thickness(2), Content = field };
                    Body.Children.Add(Fname);
                }

            }
            // Boxes are positioned with the Canvas attached properties, while DrawPoint's circles
            // use Margin instead.
            Canvas.SetLeft(border, boxEntity.Left);
            Canvas.SetTop(border, boxEntity.Top);
            designerCanvas.Children.Add(border);

        }


        #endregion


        #region RelationArea


        /// <summary>
        /// Draws a cubic Bezier from (X1, Y1) to (X2, Y2). Each control point sticks out from its
        /// end in the direction of its side, by the smaller of the horizontal and vertical
        /// distances. From (0, 0) on a Right side to (100, 40) on a Left side, the offset is 40,
        /// giving control points (40, 0) and (60, 40). When the ends share an x or y, the offset is
        /// 0 and the curve is straight.
        /// </summary>
        private System.Windows.Media.PathGeometry DrawLine(Canvas canvas, double X1, double Y1, double X2, double Y2, PointPosition fromPosition, PointPosition toPosition, Color color)
        {
            double xdiff = Math.Abs(X2 - X1);
            double ydiff = Math.Abs(Y2 - Y1);
            double minDiff = Math.Min(xdiff, ydiff);
            
            // A PointPosition other than the four sides leaves its control point at (0, 0).
            Point fromPoint = new Point();
            if (fromPosition == PointPosition.Left) fromPoint = new Point(X1 - minDiff, Y1);
            else if (fromPosition == PointPosition.Right) fromPoint = new Point(X1 + minDiff, Y1);
            else if (fromPosition == PointPosition.Top) fromPoint = new Point(X1, Y1 - minDiff);
            else if (fromPosition == PointPosition.Bottom) fromPoint = new Point(X1, Y1 + minDiff);

            Point toPoint = new Point();
            if (toPosition == PointPosition.Left) toPoint = new Point(X2 - minDiff, Y2);
            else if (toPosition == PointPosition.Right) toPoint = new Point(X2 + minDiff, Y2);
            else if (toPosition == PointPosition.Top) toPoint = new Point(X2, Y2 - minDiff);
            else if (toPosition == PointPosition.Bottom) toPoint = new Point(X2, Y2 + minDiff);

            BezierSegment connection = new BezierSegment(fromPoint, toPoint, new Point(X2, Y2), true);
            PathSegmentCollection connections = new PathSegmentCollection();
            connections.Add(connection);

            PathFigure FirstFigure = new PathFigure()
            {
                Segments = connections,
                StartPoint = new Point(X1, Y1)
            };
            PathFigureCollection collect = new PathFigureCollection();
            collect.Add(FirstFigure);

            PathGeometry firstPath = new PathGeometry() { Figures = collect };

            System.Windows.Shapes.Path linked = new System.Windows.Shapes.Path()
            {
                Data = firstPath,
                Stroke = new SolidColorBrush(color),
                StrokeThickness = connectorThickness
            };
            // The Path is added to the canvas here, and the returned geometry describes the same
            // curve.
            canvas.Children.Add(linked);
            return firstPath;
        }

        /// <summary>
        /// Picks the pair of source and sink connection points that are closest together but more
        /// than 15 pixels apart, and moves each end outward from its box. It then draws the curve
        /// in the selected or normal color and draws the end markers. If every pair is within 15
        /// pixels, the first point of each list is used.
        /// </summary>
        private void DrawClosestConnectionWithConnectionPoints(Relation relation)
        {
            double minDiff = Double.MaxValue;
            double minDist = 15.0;
            BoxEntity sourceEntity = relation.Source;
            BoxEntity sinkEntity = relation.Sink;
            // Both boxes must have at least one connection point left, or indexing [0] throws.
            BoxEntityPoint closestSourcePoint = sourceEntity.ConnectionPoints[0];
            BoxEntityPoint closestSinkPoint = sinkEntity.ConnectionPoints[0];

            foreach (BoxEntityPoint sourcePoint in sourceEntity.ConnectionPoints)
            {
                Point sp = sourcePoint.Point;
                foreach (BoxEntityPoint sinkPoint in sinkEntity.ConnectionPoints)
                {
                    Point si = sinkPoint.Point;
                    double dist = Math.Sqrt(Math.Pow(si.X - sp.X, 2) + Math.Pow(si.Y - sp.Y, 2));
                    if (dist < minDiff && dist>minDist)
                    {
                        minDiff = dist;
                        closestSourcePoint = sourcePoint;
                        closestSinkPoint = sinkPoint;
                    }
                }
            }
            Point ssp = closestSourcePoint.Point;
            Point ssi = closestSinkPoint.Point;
            double si_x = ssi.X;
            double si_y = ssi.Y;
            double sp_x = ssp.X;
            double sp_y = ssp.Y;
            int circleXSubtract=circleSize/2;
            // A 'many' source end (manyone or manymany) moves out 10 pixels, so the line meets the
            // tip of the crow's foot DrawPoint puts there. A 'one' end moves out half the circle
            // size, 4 pixels.
            if(relation.RelationType==RelationType.manyone || relation.RelationType == RelationType.manymany)
                circleXSubtract=10;
            else
                circleXSubtract = circleSize/2;

           if (closestSourcePoint.PointPosition == PointPosition.Left) sp_x -= circleXSubtract;
            if (closestSourcePoint.PointPosition == PointPosition.Top) sp_y -= circleXSubtract;
            if (closestSourcePoint.PointPosition == PointPosition.Right) sp_x += circleXSubtract;
            if (closestSourcePoint.PointPosition == PointPosition.Bottom) sp_y += circleXSubtract;

            // The sink end follows the same rule, but with onemany and manymany counting as
            // 'many'.
            if (relation.RelationType == RelationType.onemany || relation.RelationType == RelationType.manymany)
                circleXSubtract = 10;
            else
                circleXSubtract = circleSize / 2;

            if (closestSinkPoint.PointPosition == PointPosition.Left) si_x -= circleXSubtract;
            if (closestSinkPoint.PointPosition == PointPosition.Top) si_y -= circleXSubtract;
            if (closestSinkPoint.PointPosition == PointPosition.Right) si_x += circleXSubtract;
            if (closestSinkPoint.PointPosition == PointPosition.Bottom) si_y += circleXSubtract;

            // The relation is highlighted when the selected relation has the same Sink and Source
            // boxes.
            if (selectedRelation != null && selectedRelation.Sink == relation.Sink && selectedRelation.Source == relation.Source)
            {
                DrawLine(designerCanvas, sp_x, sp_y, si_x, si_y, closestSourcePoint.PointPosition, closestSinkPoint.PointPosition, connectorColor_selected);
            }
            else
            {
                DrawLine(designerCanvas, sp_x, sp_y, si_x, si_y, closestSourcePoint.PointPosition, closestSinkPoint.PointPosition, connectorColor);
            }
            // DrawConnectionPoints runs before the points are removed here, because it chooses its
            // own closest pair from the full lists. The Remove calls below then take out this
            // method's pair; points already removed are simply not found.
            DrawConnectionPoints(relation);
            sourceEntity.ConnectionPoints.Remove(closestSourcePoint);
            sinkEntity.ConnectionPoints.Remove(closestSinkPoint);
        }
        /// <summary>
        /// Draws the two end markers at the overall closest pair of connection points, with no
        /// minimum distance, then removes that pair from both boxes. The source gets a crow's foot
        /// for manymany and manyone, the sink for onemany and manymany; every other end gets a
        /// circle.
        /// </summary>
        private void DrawConnectionPoints(Relation relation)
        {
            double minDiff = Double.MaxValue;
            BoxEntity sourceEntity = relation.Source;
            BoxEntity sinkEntity = relation.Sink;
            BoxEntityPoint closestSourcePoint = sourceEntity.ConnectionPoints[0];
            BoxEntityPoint closestSinkPoint = sinkEntity.ConnectionPoints[0];

            foreach (BoxEntityPoint sourcePoint in sourceEntity.ConnectionPoints)
            {
                Point sp = sourcePoint.Point;
                foreach (BoxEntityPoint sinkPoint in sinkEntity.ConnectionPoints)
                {
                    Point si = sinkPoint.Point;
                    double dist = Math.Sqrt(Math.Pow(si.X - sp.X, 2) + Math.Pow(si.Y - sp.Y, 2));
                    if (dist < minDiff)
                    {
                        minDiff = dist;
                        closestSourcePoint = sourcePoint;
                        closestSinkPoint = sinkPoint;
                    }
                }
            }

            bool many = false;
            if (relation.RelationType == RelationType.manymany || relation.RelationType == RelationType.manyone)
                many = true;

            DrawPoint(closestSourcePoint, many);

            if (relation.RelationType == RelationType.onemany || relation.RelationType == RelationType.manymany)
                many = true;
            else
                many = false;
            
            DrawPoint(closestSinkPoint, many);

            sourceEntity.ConnectionPoints.Remove(closestSourcePoint);
            sinkEntity.ConnectionPoints.Remove(closestSinkPoint);
        }

        /// <summary>
        /// Draws a marker just outside a connection point: three lines forming a crow's foot for a
        /// 'many' end, or a filled circle for a 'one' end. The side sets the rotation and a
        /// 10-pixel outward shift; for example, Right gives 90 degrees and a shift of 10 to the
        /// right.
        /// </summary>
        private void DrawPoint(BoxEntityPoint sourceEntityPoint, bool many)
        {
            Point sp = sourceEntityPoint.Point;
            int rotation = 0;
            int hshift = 0;
            int vshift = 0;
            if (sourceEntityPoint.PointPosition == PointPosition.Top)
            {
                rotation = 0;
                vshift = -10;
            }
            else if (sourceEntityPoint.PointPosition == PointPosition.Right)
            {
                rotation = 90;
                hshift = 10;
            }
            else if (sourceEntityPoint.PointPosition == PointPosition.Bottom)
            {
                rotation = 180;
                vshift = 10;
            }
            else if (sourceEntityPoint.PointPosition == PointPosition.Left)
            {
                rotation = 270;
                hshift = -10;
            }

            if (many)
            {
                // The three lines start at the point and run 10 pixels down, one straight and two
                // spreading 5 pixels to each side. As built, before transforming, they suit a Top
                // side.
                System.Windows.Shapes.Line l1 = new System.Windows.Shapes.Line();
                l1.X1 = sp.X;
                l1.Y1 = sp.Y;
                l1.X2 = sp.X;
                l1.Y2 = sp.Y + 10;
                l1.Stroke = connectorBrush;
                l1.StrokeThickness = connectorThickness;

                System.Windows.Shapes.Line l2 = new System.Windows.Shapes.Line();
                l2.X1 = sp.X;
                l2.Y1 = sp.Y;
                l2.X2 = sp.X - 5;
                l2.Y2 = sp.Y + 10;
                l2.Stroke = connectorBrush;
                l2.StrokeThickness = connectorThickness;

                System.Windows.Shapes.Line l3 = new System.Windows.Shapes.Line();
                l3.X1 = sp.X;
                l3.Y1 = sp.Y;
                l3.X2 = sp.X + 5;
                l3.Y2 = sp.Y + 10;
                l3.Stroke = connectorBrush;
                l3.Stroke = connectorBrush;
                l3.StrokeThickness = connectorThickness;

                // The group first rotates about the shared start point, then shifts outward. For
                // Top, the lines move up 10, so the tip sits 10 above the edge and the open end
                // touches it. For Right, a 90-degree clockwise turn makes them run 10 pixels left,
                // and the shift puts the tip 10 right of the edge.
                System.Windows.Media.TranslateTransform trans = new System.Windows.Media.TranslateTransform(hshift, vshift);
                System.Windows.Media.RotateTransform rote = new System.Windows.Media.RotateTransform(rotation, l2.X1, l2.Y1);
                System.Windows.Media.TransformGroup transformGroup = new System.Windows.Media.TransformGroup();
                transformGroup.Children.Add(rote);
                transformGroup.Children.Add(trans);
                l2.RenderTransform = transformGroup;
                l1.RenderTransform = transformGroup;
                l3.RenderTransform = transformGroup;

                designerCanvas.Children.Add(l1);
                designerCanvas.Children.Add(l2);
                designerCanvas.Children.Add(l3);
            }
            else if (!many)
            {
                System.Windows.Shapes.Ellipse connpoint = new System.Windows.Shapes.Ellipse();
                connpoint.StrokeThickness = connectorThickness;
                connpoint.Stroke = connectorBrush;
                connpoint.Fill = connectorBrush;
                connpoint.HorizontalAlignment = HorizontalAlignment.Center;
                connpoint.VerticalAlignment = VerticalAlignment.Center;
                connpoint.Width = circleSize;
                connpoint.Height = circleSize;
                // The circle centre is moved half the shift outward, then pulled back by the
                // radius, so it sits nearly on the edge. For Top, vshift -10 gives a centre y of
                // sp.Y - 5 + 4 = sp.Y - 1.
                positionEllipse(connpoint, connpoint.Width, connpoint.Height, sp.X + hshift / 2 + (hshift < 0 ? circleSize / 2 : hshift > 0 ? -circleSize / 2 : 0), sp.Y + vshift / 2 + (vshift < 0 ? circleSize / 2 : vshift > 0 ? -circleSize / 2 : 0));

                designerCanvas.Children.Add(connpoint);
            }
        }

        /// <summary>
        /// Places an ellipse by Margin so its centre lands on the given point. For an 8-pixel
        /// circle centred at (100, 50), the margin's left and top are 96 and 46.
        /// </summary>
        private void positionEllipse(System.Windows.Shapes.Ellipse ellipse, double width, double height, double desiredCenterX, double desiredCenterY)
        {
            double halfW = width / 2;
            double halfH = height / 2;
            
            // Just set the margin properties -- this is way easier than messing with Canvas.SetLeft/Canvas.SetTop and the attached property junk
            double left = desiredCenterX-halfW;
            double top = desiredCenterY-halfH;
            ellipse.Margin = new Thickness(left, top, 0, 0);
        }

        /// <summary>
        /// Holds one relation and a centre point for a small clickable square. Clicking the square
        /// makes that relation the highlighted one in the owning control.
        /// </summary>
        public class RelationSelector
        {
            private Relation relation;
            private Point position;
            private bool isSource;
            private VisualDatamapUC datamap;

            public RelationSelector(Relation rel, Point position_center, bool isSource, VisualDatamapUC datamap)
            {
                this.relation = rel;
                this.position = position_center;
                this.isSource = isSource;
                this.datamap = datamap;
            }

            /// <summary>
            /// Only sets the selection. The highlight appears at the next DrawEverything.
            /// </summary>
            public void ClickMe(object sender, MouseButtonEventArgs e)
            {
                datamap.selectedRelation = relation;
            }

            /// <summary>
            /// Adds a 10 by 10 square centred on the stored position; the -5 offsets are half its
            /// size.
            /// </summary>
            public void Draw()
            {
                Border border = new Border
                {
                    Name = ToString()+isSource.ToString().ToLower(),
                    Width = 10,
                    Height = 10,
                    Background = Brushes.White,
                    CornerRadius = new CornerRadius(0),
                    BorderBrush = Brushes.Tomato,
                    BorderThickness = new Thickness(1.0),
                    Tag = this
                };
                border.MouseLeftButtonDown += new MouseButtonEventHandler(ClickMe);
                datamap.designerCanvas.Children.Add(border);

                Canvas.SetLeft(border, position.X-5);
                Canvas.SetTop(border, position.Y-5);
            }
        }


        #endregion
    }
}
