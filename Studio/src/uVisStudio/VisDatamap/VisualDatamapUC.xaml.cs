/*
 * Draws a database map as movable, resizable boxes on a WPF canvas, joined by curved relation
 * lines with one/many end markers, and saves and restores the box layout to a text file beside the
 * map. When a map file opens, CreateEntities builds one box per table and one relation per related
 * table pair from Maps.Hotmap. DrawEverything then rebuilds the whole canvas from those lists, and
 * RetrieveSetup applies any saved positions and redraws. Mouse handlers on each box decide whether
 * a press starts a drag or an edge resize, recording this in selectedBox, isDragging and
 * isResizing; the canvas-level move handler then edits the box geometry and redraws on every move.
 * LayoutChanged is raised by those edits and gates SaveSetup, which runs at shutdown, from Clean
 * and from a right-click menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Windows.Shapes;
using VisTool;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Brushes = System.Windows.Media.Brushes;
using Label = System.Windows.Controls.Label;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Canvas = System.Windows.Controls.Canvas;
using uVisStudio.Properties;


namespace uVisStudio.VisDatamap
{
    /// <summary>
    /// Interaction logic for VisualDatamapUC.xaml
    /// </summary>
    public partial class VisualDatamapUC : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Boxes in drawing order: DrawEverything adds them to the canvas in this order, so the
        /// last box is on top. BorderMouseLeftButtonDown moves a pressed box to the end so it
        /// overlaps the others.
        /// </summary>
        List<BoxEntity> entities = new List<BoxEntity>();
        /// <summary>
        /// Connections between boxes, built by CreateEntities with duplicates removed; each one is
        /// drawn as a line plus two end markers on every redraw.
        /// </summary>
        List<Relation> relations = new List<Relation>();
        List<RelationSelector> relationSelectors =new List<RelationSelector>();
		/// <summary>
		/// Maps each drawn border's Uid (the table name) to its box. DrawEverything clears it and
		/// DrawBoxEntity refills it, so it only holds boxes drawn in the latest pass.
		/// </summary>
		Dictionary<string, BoxEntity> borderDictionary = new Dictionary<string, BoxEntity>();
		/// <summary>
		/// Mouse offset inside the pressed border at the start of a drag, subtracted from later
		/// canvas positions so the box keeps its grip point under the cursor.
		/// </summary>
		Point relativeControlPosition;
        /// <summary>
        /// Uid of the box under a left-button press, or null. The move handler clears it whenever
        /// it sees the left button released.
        /// </summary>
        string selectedBox;
        /// <summary>
        /// Relation last picked through a RelationSelector;
        /// DrawClosestConnectionWithConnectionPoints draws the relation with matching source and
        /// sink in connectorColor_selected.
        /// </summary>
        Relation selectedRelation;
        /// <summary>
        /// Set by any move, resize or expand/collapse, and cleared by RetrieveSetup. SaveSetup does
        /// nothing while it is false, so an untouched layout never prompts.
        /// </summary>
        bool LayoutChanged = false;

        /// <summary>
        /// Which edge or corner of a box is being dragged, by compass direction; No means the press
        /// was not near any edge.
        /// </summary>
        public enum resizing { No, N, NE, E, SE, S, SW, W, NW };
        /// <summary>
        /// Snapshot of a box taken when a resize starts. The move handler computes new sizes from
        /// curr_width, curr_height and resizePoint, not from the box's current values, so the size
        /// follows the total mouse travel since the press.
        /// </summary>
        class resizeStruct
        {
            public resizing resize_dir;
            public int curr_width;
            public int curr_height;
            public int min_width;
            public int min_height;
            public int top;
            public int bottom;
            public int left;
            public int right;
            public Point resizePoint;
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
                resizePoint = new Point(-1, -1); //the last left mouse position that changed size
            }
            public resizeStruct(resizing _resize_dir, int _curr_width, int _curr_height, int _min_width, int _min_height,
                                int _top, int _bottom, int _left, int _right, Point _resizePoint)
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
        /// <summary>
        /// Null when no resize is in progress. A non-null value with resize_dir other than No means
        /// the move handler resizes instead of dragging.
        /// </summary>
        resizeStruct isResizing = null;
        bool isDragging = false;

        /// <summary>
        /// Smallest height and width the move handler allows during a resize. South and east edges
        /// clamp to these values; north and west edges stop following the mouse once a smaller size
        /// would result.
        /// </summary>
        int BE_MinHeight = 22;
        int BE_MinWidth = 40;

        //connector drawing code
        System.Windows.Media.Color connectorColor = System.Windows.Media.Colors.Black;
        System.Windows.Media.Color connectorColor_selected = System.Windows.Media.Colors.Tomato;
        System.Windows.Media.Brush connectorBrush = System.Windows.Media.Brushes.Black;
        System.Windows.Media.Brush boxBrush = System.Windows.Media.Brushes.Ivory;
        System.Windows.Media.Brush boxBorderBrush = System.Windows.Media.Brushes.DarkRed;
        int connectorThickness = 2;
        Thickness boxBorderThickness = new Thickness(1);
        /// <summary>
        /// Diameter of the round "one" end marker. Half of it is also the gap left between a line's
        /// end and a "one" marker.
        /// </summary>
        int circleSize = 8;

        public VisualDatamapUC()
        {
            InitializeComponent();
            // Registers this control as the shared datamap instance so other code can reach it
            // through StudioBase.
            StudioBase.datamap = this;

            // Handlers on the control itself keep receiving moves and releases when the cursor
            // leaves the box being dragged or resized.
            MouseMove += CanvasMouseMove;
            MouseLeftButtonUp += CanvasMouseUp;

            OpenFileCommand.MapFileOpened += OnMapFileOpened;
            selectedRelation = null;

            // Offers to save the layout when the application shuts down; SaveSetup only asks if
            // LayoutChanged is set.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
		}
		void Dispatcher_ShutdownStarted(object sender, System.EventArgs e)
		{
			SaveSetup();
		}

        /// <summary>
        /// Order matters: RetrieveSetup looks boxes up by name in entities, so CreateEntities must
        /// run first. RetrieveSetup redraws again after applying the saved geometry.
        /// </summary>
        void OnMapFileOpened(object sender, EventArgs e)
        {
            CreateEntities();
            DrawEverything();
            RetrieveSetup();
        }

        /// <summary>
        /// Sizes the control as a square growing with the square root of the table count, e.g. 16
        /// tables give 150 * 4 = 600. Maps.Hotmap must be non-null here.
        /// </summary>
        void SetCanvasSizeStandard()
        {            
            double defSize = 150 * Math.Sqrt(Maps.Hotmap.getTableNames().Count);
            this.Width = defSize;
            this.Height = defSize;
            this.MinHeight = defSize;
            this.MinWidth = defSize;
        }

        #region init VisER
        /// <summary>
        /// Rebuilds entities and relations from Maps.Hotmap. Boxes are laid out left to right in
        /// rows and wrap when the next left position passes a limit. Each ordered pair of tables
        /// with at least one relationship yields a Relation, and equal relations are then reduced
        /// to a single one. Returns with empty lists when there is no map or no table list.
        /// </summary>
        public void CreateEntities()
        {
            entities.Clear();
            relations.Clear();
            borderDictionary.Clear();

            // Name-keyed lookup used while building relations; Add throws if two tables share a
            // name.
            Dictionary<string,BoxEntity> tmp_entities = new Dictionary<string, BoxEntity>();
            if(Maps.Hotmap == null)
                return;
            List<string> tables = Maps.Hotmap.getTableNames();

            if (tables == null)
                return;

            // Right edge at which a row wraps. With 9 tables it is 200 * 3 - 150 = 450: left
            // positions run 5, 205, 405, then 605 exceeds 450, so three boxes fit per row.
            int rowWidthLimit = (int)(200 * Math.Sqrt(Maps.Hotmap.getTableNames().Count)) - 150;
            int topPos = 5;
            int leftPos = 5;
            // layoutRow counts wrapped rows; each row sits 100 units below the previous one,
            // starting at top 5.
            for (int tableIndex = 0, layoutRow = 0; tableIndex < tables.Count; tableIndex++)
            {
                // The first primary key column of the table, null when it has none.
                string pk = Maps.Hotmap.Tables[tables[tableIndex]].Keys.Keys.FirstOrDefault();
                // Every column except the first key column; the key is passed to the box
                // separately.
                List<string> nonKeyColumns = new List<string>();
                foreach (KeyValuePair<string, Column> col_pair in Maps.Hotmap.Tables[tables[tableIndex]].Columns)
                {
                    if (col_pair.Key != pk)
                        nonKeyColumns.Add(col_pair.Key);
                }

                // Width grows with the non-key column count, e.g. 4 columns give 4 * 20 + 45 =
                // 125.
                int widthBox = nonKeyColumns.Count * 20 + 45;
                int heightBox = 30;
                BoxEntity tempBox = new BoxEntity(tables[tableIndex], pk, leftPos, topPos + layoutRow * 100, 150, widthBox, heightBox, nonKeyColumns);
                tmp_entities.Add(tempBox.Name, tempBox);

                //New box on right
                leftPos = leftPos + 200;
                // Past the row limit, the next box starts again at the left margin of a new row.
                if (leftPos > rowWidthLimit)
                {
                    leftPos = 5;
                    layoutRow++;

                }

            }

            //Add all necessary relations to the entities.            
            foreach (string fromTable in tables)
            {
                BoxEntity fromBox = tmp_entities[fromTable];
                foreach (string toTable in tables)
                {
                    // Every ordered pair is checked, a table with itself included. Only the first
                    // relationship of a pair is used, and its cardinality picks the relation type;
                    // any value other than MANY or ONE gives unknown.
                    if (Maps.Hotmap.GetRelations(fromTable, toTable).Count > 0)
                    {

                        Relationship rel = Maps.Hotmap.GetRelations(fromTable, toTable)[0];
                        BoxEntity toBox = tmp_entities[toTable];
                        Relation relation;
                        if (rel.Cardinality == CardinalityType.MANY)
                        {
                            relation = new Relation(toBox, fromBox, RelationType.onemany);
                            relations.Add(relation);
                        }
                        else if (rel.Cardinality == CardinalityType.ONE)
                        {
                            relation = new Relation(toBox, fromBox, RelationType.manyone);
                            relations.Add(relation);
                        }
                        else
                        {
                            relation = new Relation(toBox, fromBox, RelationType.unknown);
                            relations.Add(relation);
                        }
                    }                    
                }
                entities.Add(fromBox);
            }

            //Clean up duplicate relations
            int i = 0;
            // For each relation, looks for an equal one later in the list. If found, the earlier
            // copy is removed and i stays put, because the next element has shifted into index i.
            // Otherwise i advances, so the last occurrence of each set of equal relations
            // survives.
            while (i < relations.Count)
            {
                bool exists = false;
                for (int j = i + 1; j < relations.Count; j++)
                {
                    if (relations[i].Equals(relations[j]))
                        exists = true;
                }
                if (exists)
                    relations.RemoveAt(i);
                else
                    i++;
            }

            //Create selectors. 
            foreach (Relation rel in relations)
            {
                RelationSelector rs = new RelationSelector(rel, new Point(0, 0), false, this);
                relationSelectors.Add(rs);
            }
            
        }

        /// <summary>
        /// Rebuilds the whole canvas from scratch. Relation lines and end markers are added first
        /// and boxes last, so the boxes cover the line ends. Every handler that changes geometry
        /// calls this instead of updating single elements.
        /// </summary>
        public void DrawEverything()
        {
            designerCanvas.Children.Clear();            
            // Cleared here because DrawBoxEntity re-adds an entry for every box it draws.
            borderDictionary.Clear();


            foreach (BoxEntity be in entities)
            {
                // Fresh connection points are needed on every pass, because drawing each relation
                // below removes the points it uses from both boxes.
                be.MakeConnectionPoints();
            }

            foreach (Relation rel in relations)
            {
               DrawClosestConnectionWithConnectionPoints(rel);
            }
            
            foreach (BoxEntity boxEntity in entities)
            {
                // A box whose drawing threw once is marked disabled and left out of every later
                // pass.
                if(!boxEntity.disabled)
                    DrawBoxEntity(boxEntity); //draw after the lines, to have them on top of the lines!
            }

        }
        #endregion

        /// <summary>
        /// Opens a small WinForms dropdown at the cursor with Save, Retrieve and Cancel entries.
        /// Nothing is shown while there is no application directory, since the layout file lives
        /// there.
        /// </summary>
        public void RightClickOnCanvas(object sender, MouseButtonEventArgs e)
        {            
            if (VisEngine.ApplicationDirectory == "")
                return;
            
            System.Windows.Forms.ListView setup_listView = new System.Windows.Forms.ListView();
            setup_listView.Items.Add("Save layout");            
            setup_listView.Items.Add("Retrieve layout");
            setup_listView.Items.Add("Cancel");
            setup_listView.MultiSelect = false;
            setup_listView.Height = 48; 
            setup_listView.View = System.Windows.Forms.View.SmallIcon;
            // OneClick activation raises ItemActivate on a single click, which runs the chosen
            // action.
            setup_listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            setup_listView.ItemActivate += setup_listView_ItemActivate;

            System.Windows.Forms.ToolStripDropDown myToolStrip = new System.Windows.Forms.ToolStripDropDown();
            myToolStrip.ImageScalingSize =new System.Drawing.Size(0, 0);
            myToolStrip.ShowItemToolTips = true;
            myToolStrip.AutoSize = false;
            myToolStrip.Margin = System.Windows.Forms.Padding.Empty;
            myToolStrip.Padding = System.Windows.Forms.Padding.Empty;
            System.Windows.Forms.ToolStripControlHost tsHost = new System.Windows.Forms.ToolStripControlHost(setup_listView);
            tsHost.Margin = System.Windows.Forms.Padding.Empty;
            tsHost.Padding = System.Windows.Forms.Padding.Empty;
            tsHost.AutoSize = false;
            tsHost.Size = setup_listView.Size;
            tsHost.ToolTipText = "\"Save setup\" saves the current positions and sizes of \n"
                               + "the tables (the boxes representing database tables) for \n" 
                               + " recreating of this setup in another session of Vistool.\n\n"
                               + "\"Retrieve setup\" loads the setup that was previously saved \n"
                               + "for this datamap, and repositions and resizes the boxes.";
                         
            myToolStrip.Size = setup_listView.Size;

            myToolStrip.Items.Add(tsHost);
            // PointToScreen converts the WPF cursor position to the screen coordinates that
            // ToolStripDropDown.Show expects.
            System.Windows.Point formsPt = this.PointToScreen(Mouse.GetPosition(this));
            myToolStrip.Show((int)formsPt.X, (int)formsPt.Y);

        }
        /// <summary>
        /// Runs the menu entry that was clicked and closes the dropdown. Cancel matches neither
        /// branch, so it only closes.
        /// </summary>
        public void setup_listView_ItemActivate(object sender, EventArgs e)
        {
            System.Windows.Forms.ListView listItem = sender as System.Windows.Forms.ListView;
            string op = listItem.SelectedItems[0].ToString();
            // ListViewItem.ToString returns "ListViewItem: {text}". Dropping the first 15 and the
            // last character leaves the text, e.g. "ListViewItem: {Save layout}" (27 chars) gives
            // Substring(15, 11) = "Save layout".
            op = op.Substring(15, op.Length - 16); 
            if (op.Equals("Save layout"))
            {
                SaveSetup();
            }
            else if (op.Equals("Retrieve layout"))
            {
                RetrieveSetup();
            }
            // The hosted list's parent is the dropdown built in RightClickOnCanvas.
            System.Windows.Forms.ToolStripDropDown dropdown = listItem.Parent as System.Windows.Forms.ToolStripDropDown;
            dropdown.Close();
        }

        /// <summary>
        /// Offers to save before emptying the lists, since SaveSetup writes out the current
        /// entities.
        /// </summary>
        public void Clean()
        {
            SaveSetup();
            relations.Clear();
            entities.Clear();
        }
        #region save/read setup
        /// <summary>
        /// After a Yes, writes dir\MapFile.visER: a header of lines starting with "'", then one
        /// block per box of "Key: value" lines, with separator lines starting with "-". ReadvisER
        /// skips both kinds of line.
        /// </summary>
        public void SaveSetup()
        {
            if (VisEngine.ApplicationDirectory == "" || !LayoutChanged)
                return;
            MessageBoxResult res= System.Windows.MessageBox.Show("Save the datamap layout?", "Save datamap layout?", MessageBoxButton.YesNo);
            if (res == MessageBoxResult.No)
                return;

            // This writer overwrites any earlier file; the box blocks are then appended through a
            // second writer.
            StreamWriter sw = new StreamWriter(VisEngine.ApplicationDirectory + "\\" + VisEngine.MapFile + ".visER");
            sw.WriteLine("' Positioning and sizing of box entities for \"" + VisEngine.MapFile + ".vis\"" + "\n" +
                         "' Created " + DateTime.Now);
            sw.Close();
            using (StreamWriter stream = File.AppendText(VisEngine.ApplicationDirectory + "\\" + VisEngine.MapFile + ".visER"))
            {
                stream.WriteLine("-------------------------------------------------");

                foreach (BoxEntity box in entities)
                {
                    writeBoxEntity(box, stream);
                }
                stream.Close();
            }

        }
        /// <summary>
        /// Resets LayoutChanged, applies a saved layout if one can be read, then redraws. Any
        /// failure to open or read the file is ignored, so the layout from CreateEntities stays as
        /// it is.
        /// </summary>
        public void RetrieveSetup()
        {
            LayoutChanged = false;
            try
            {
                using (StreamReader stream = new StreamReader(VisEngine.ApplicationDirectory + "\\" + VisEngine.MapFile + ".visER"))
                {
                    ReadvisER(stream);
                }
            }
            catch (Exception ) { } //No need to bother the user the first time you open a project (i.e. not when a separate file exists that has saved the setup).
            DrawEverything();
        }

        /// <summary>
        /// Key spellings must match the case labels in ReadvisER exactly, or those values are
        /// skipped on reading.
        /// </summary>
        private void writeBoxEntity(BoxEntity box, StreamWriter stream)
        {
            
            stream.WriteLine("BoxEntity: " + box.Name);        
            stream.WriteLine("Top: " + box.Top);
            stream.WriteLine("Left: " + box.Left);
            stream.WriteLine("Width: " + box.Width);
            stream.WriteLine("Height: " + box.Height);
            // bool prints as "True" or "False", which Boolean.Parse accepts when reading back.
            stream.WriteLine("fieldsVisible: " + box.FieldsVisible);
            stream.WriteLine("height_expanded: " + box.height_expanded);
            stream.WriteLine("height_collapsed: " + box.height_collapsed);
            stream.WriteLine("-------------------------------------------------");
            stream.Flush();
        }

        /// <summary>
        /// Reads "Key: value" lines. A BoxEntity line selects the box with that name, and following
        /// keys set that box's fields. If the name matches no box, curBox is null and the keys up
        /// to the next BoxEntity line are ignored.
        /// </summary>
        private void ReadvisER(StreamReader stream)
        {

            string line;
            BoxEntity curBox = null;
            // The name lookups run over a snapshot of the list; the boxes in it are the same
            // objects, so changes to them reach entities.
            List<BoxEntity> entitiesCopy = entities.ToList();

            while ((line = stream.ReadLine()) != null)
            {
                if (line.StartsWith("-") || line.StartsWith("'"))
                    continue;

                // Splitting on ": " with empty parts dropped turns "Top: 105" into ["Top", "105"].
                // A blank line gives an empty array and "Top: " gives just ["Top"]. Both then
                // throw on indexing and are caught below.
                string[] arr = line.Split(new string[] { ": " }, System.StringSplitOptions.RemoveEmptyEntries);
                
                try
                {
                    switch (arr[0])
                    {
                        case "BoxEntity":
                            curBox = entitiesCopy.Find((i) => i.Name == arr[1]);
                            break;
                        case "Top":
                            if (curBox != null)
                                curBox.Top = Int32.Parse(arr[1]);
                            break;
                        case "Left":
                            if (curBox != null)
                                curBox.Left = Int32.Parse(arr[1]);
                            break;
                        case "Width":
                            if (curBox != null)
                                curBox.Width = Int32.Parse(arr[1]);
                            break;
                        case "Height":
                            if (curBox != null)
                                curBox.Height = Int32.Parse(arr[1]);
                            break;
                        case "fieldsVisible":
                            if (curBox != null)
                                curBox.FieldsVisible = Boolean.Parse(arr[1]);
                            break;
                        case "height_expanded":
                            if (curBox != null)
                                curBox.height_expanded = Int32.Parse(arr[1]);
                            break;
                        case "height_collapsed":
                            if (curBox != null)
                                curBox.height_collapsed = Int32.Parse(arr[1]);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e) { System.Console.WriteLine("Something went wrong in ReadvisER() " + e.ToString()); }
            }
            stream.Close();

        }
        #endregion


        #region clickevents (Events for resizing and dragging boxes, such as mousemove etc)
        /// <summary>
        /// Toggles whether the box lists its columns, then redraws. Marking the event handled keeps
        /// the press from bubbling to the border's MouseLeftButtonDown, which would otherwise start
        /// a drag or resize.
        /// </summary>
        public void ExpandButtonClicked(object sender, MouseButtonEventArgs e)
        {
            LayoutChanged = true;
            
            //set visibility of the list inside the box entity.            
            Border b = (Border)((System.Windows.Controls.Panel)((StackPanel)((Image)sender).Parent).Parent).Parent; // b==box/border
            string name = b.Uid;
            BoxEntity box = (BoxEntity)(b).Tag;

            if (box == null)
            {
                System.Windows.MessageBox.Show("There is no BoxEntity with the name: " + name);
                return;
            }
        
            box.FieldsVisible = !box.FieldsVisible;
            box.last_clicked = DateTime.MinValue;
            // Clears any drag or resize state so the next mouse move does not act on the box.
            isDragging = false;        
            isResizing =null;

            DrawEverything();
            e.Handled = true;
        }
        public void MouseEnterExpandButtonBoxEntity(object sender, EventArgs e)
        {
            if(Mouse.LeftButton != MouseButtonState.Pressed)
                Cursor = System.Windows.Input.Cursors.Hand;
        }
        public void MouseExitExpandButtonBoxEntity(object sender, EventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #region Mouse movement on canvas
        /// <summary>
        /// While the left button is down, moves or resizes the box in selectedBox and redraws on
        /// every event. A drag keeps the grip offset, so the box's top-left is the cursor minus
        /// relativeControlPosition. A resize derives the new size from the travel since the press;
        /// for example, a north resize starting at y=100 with height 60 and moving to y=80 gives
        /// height 100 - 80 + 60 = 80, with Top set to 80.
        /// </summary>
        private void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (selectedBox == null)
                    return;

                // selectedBox holds the border Uid, which is the table name. It is only set by a
                // press on a box that was drawn in the current pass, so the lookup finds it.
                BoxEntity box = borderDictionary[selectedBox];


                if ((isResizing == null || isResizing.resize_dir == resizing.No) && isDragging == true)
                {
                    Point p = Mouse.GetPosition(designerCanvas);
                    if (box.Left != (int)p.X - (int)relativeControlPosition.X)
                    {
                        box.Left = ((int)p.X - (int)relativeControlPosition.X);
                        LayoutChanged = true;
                    }
                    if (box.Top != (int)p.Y - (int)relativeControlPosition.Y)
                    {
                        box.Top = ((int)p.Y - (int)relativeControlPosition.Y);
                        LayoutChanged = true;
                    }
                    DrawEverything();
                }
                else if (isResizing != null && isResizing.resize_dir != resizing.No)
                {
                    Point p = Mouse.GetPosition(this);
                    int new_width, new_height;


                    if (isResizing.resize_dir == resizing.N || isResizing.resize_dir == resizing.NE || isResizing.resize_dir == resizing.NW)
                    {
                        // Moving up by d adds d to the starting height; the top edge follows the
                        // cursor only while the result is at least BE_MinHeight.
                        new_height = (int)isResizing.resizePoint.Y - (int)p.Y + isResizing.curr_height;
                        if (new_height >= BE_MinHeight && box.Height != new_height)
                        {
                            box.Height = new_height;
                            box.Top = (int)p.Y;
                            LayoutChanged = true;
                        }
                    }
                    if (isResizing.resize_dir == resizing.S || isResizing.resize_dir == resizing.SE || isResizing.resize_dir == resizing.SW)
                    {
                        // Moving down by d adds d to the starting height, clamped to BE_MinHeight,
                        // so the top edge stays fixed.
                        new_height = (int)p.Y - (int)isResizing.resizePoint.Y + isResizing.curr_height;
                        new_height = new_height < BE_MinHeight ? BE_MinHeight : new_height;
                        if (box.Height != new_height)
                        {
                            box.Height = new_height;
                            LayoutChanged = true;
                        }
                    }
                    if (isResizing.resize_dir == resizing.W || isResizing.resize_dir == resizing.SW || isResizing.resize_dir == resizing.NW)
                    {
                        // Same rule as the north edge, on the x axis against BE_MinWidth.
                        new_width = (int)isResizing.resizePoint.X - (int)p.X + isResizing.curr_width;
                        if (new_width >= BE_MinWidth && box.Width != new_width)
                        {
                            box.Width = new_width;
                            box.Left = (int)p.X;
                            LayoutChanged = true;
                        }
                    }
                    if (isResizing.resize_dir == resizing.E || isResizing.resize_dir == resizing.SE || isResizing.resize_dir == resizing.NE)
                    {
                        // Same rule as the south edge, on the x axis against BE_MinWidth.
                        new_width = (int)p.X - (int)isResizing.resizePoint.X + isResizing.curr_width;
                        new_width = new_width < BE_MinWidth ? BE_MinWidth : new_width;
                        if (box.Width != new_width)
                        {                            
                            box.Width = new_width;                            
                            LayoutChanged = true;
                        }
                    }
                    // Stores the new height under the current expanded or collapsed state, so each
                    // state keeps its own height.
                    if (box.FieldsVisible)
                        box.height_expanded = box.Height;
                    else
                        box.height_collapsed = box.Height;
                    DrawEverything();
                }
            }
            else
            {
                // A move with the button released ends any selection, so later moves change
                // nothing until a new press.
                selectedBox = null;
            }
        }

        /// <summary>
        /// Ends any drag or resize when the button is released anywhere on the control.
        /// </summary>
        public void CanvasMouseUp(object sender, MouseEventArgs e)
        {
            DrawEverything();
            isResizing = null;
            isDragging = false;
        }
        private void BorderMouseHoverExit(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Picks the resize cursor from the mouse position without starting anything; it does
        /// nothing while a drag or resize is already running. Uses the same 6-unit edge test as
        /// BorderMouseLeftButtonDown.
        /// </summary>
        private void BorderMouseHoverMargin(object sender, MouseEventArgs e)
        {
            if (isResizing != null || isDragging)
                return;

            Border b = (Border)sender;
            BoxEntity box = (BoxEntity)(b).Tag;

            Point mpos = Mouse.GetPosition(this);
            resizeStruct tresize = new resizeStruct();
            tresize.top = box.Top;
            tresize.left = box.Left;
            tresize.right = box.Left + box.Width;
            tresize.bottom = box.Top + box.Height;
            int margins = 6; //six pixels on all sides, that is able to resize the boxEntity.
            // The tests run in order: top, then bottom (which wins if both match), then left and
            // right, which turn N or S into a corner. E.g. 3 units below the top and 2 right of
            // the left edge gives N, then NW.
            if (Math.Abs(mpos.Y - tresize.top) < margins)  //top
                tresize.resize_dir = resizing.N;
            if (Math.Abs(mpos.Y - tresize.bottom) < margins) //bottom
                tresize.resize_dir = resizing.S;
            if (Math.Abs(mpos.X - tresize.left) < margins)  //left
                tresize.resize_dir = tresize.resize_dir == resizing.N ? resizing.NW : (tresize.resize_dir == resizing.S ? resizing.SW : resizing.W);
            if (Math.Abs(mpos.X - tresize.right) < margins) //right
                tresize.resize_dir = tresize.resize_dir == resizing.N ? resizing.NE : (tresize.resize_dir == resizing.S ? resizing.SE : resizing.E);

            if (tresize.resize_dir == resizing.N || tresize.resize_dir == resizing.S)
                Cursor = System.Windows.Input.Cursors.SizeNS;
            else if (tresize.resize_dir == resizing.W || tresize.resize_dir == resizing.E)
                Cursor = System.Windows.Input.Cursors.SizeWE;
            else if (tresize.resize_dir == resizing.NW || tresize.resize_dir == resizing.SE)
                Cursor = System.Windows.Input.Cursors.SizeNWSE;
            else if (tresize.resize_dir == resizing.NE || tresize.resize_dir == resizing.SW)
                Cursor = System.Windows.Input.Cursors.SizeNESW;
            else
                if (Mouse.LeftButton != MouseButtonState.Pressed && Cursor != System.Windows.Input.Cursors.Hand)
                    Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Raises the box to the top of the drawing order and records it as selected. A press
        /// within 6 units of an edge snapshots the box into isResizing; any other press starts a
        /// drag and records the grip offset inside the border. Then reports the press time to the
        /// box.
        /// </summary>
        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border b = (Border)sender;
            BoxEntity box = (BoxEntity)b.Tag;
                        
            //Always put this box on top of the others! Makes one able to overlap boxes.
            entities.Remove(box);
            // Removing and re-adding moves the box to the end of entities, so DrawEverything draws
            // it last.
            entities.Add(box);
            
            Point originalMarginPoint = Mouse.GetPosition(this);

            selectedBox = b.Uid;

            // The snapshot holds the starting size and press point that CanvasMouseMove measures
            // resizing from.
            resizeStruct tresize = new resizeStruct();
            tresize.resizePoint = originalMarginPoint;
            tresize.curr_height = box.Height;
            tresize.curr_width = box.Width;
            tresize.min_height = 30;
            tresize.min_width = 150;
            tresize.top = box.Top;
            tresize.left = box.Left;
            tresize.right = box.Left + box.Width;
            tresize.bottom = box.Top + box.Height;
            int margins = 6; //six pixels on all sides, that is able to resize the boxEntity.
            if (Math.Abs(originalMarginPoint.Y - tresize.top) < margins)  //top
                tresize.resize_dir = resizing.N;
            if (Math.Abs(originalMarginPoint.Y - tresize.bottom) < margins) //bottom
                tresize.resize_dir = resizing.S;
            if (Math.Abs(originalMarginPoint.X - tresize.left) < margins)  //left
                tresize.resize_dir = tresize.resize_dir == resizing.N ? resizing.NW : (tresize.resize_dir == resizing.S ? resizing.SW : resizing.W);
            if (Math.Abs(originalMarginPoint.X - tresize.right) < margins) //right
                tresize.resize_dir = tresize.resize_dir == resizing.N ? resizing.NE : (tresize.resize_dir == resizing.S ? resizing.SE : resizing.E);
            if (tresize.resize_dir != resizing.No)
                isResizing = tresize;
            else
            {
                isResizing = null;
                isDragging = true;
            }


            if (tresize.resize_dir == resizing.N || tresize.resize_dir == resizing.S)
                Cursor = System.Windows.Input.Cursors.SizeNS;
            else if (tresize.resize_dir == resizing.W || tresize.resize_dir == resizing.E)
                Cursor = System.Windows.Input.Cursors.SizeWE;
            else if (tresize.resize_dir == resizing.NW || tresize.resize_dir == resizing.SE)
                Cursor = System.Windows.Input.Cursors.SizeNWSE;
            else if (tresize.resize_dir == resizing.NE || tresize.resize_dir == resizing.SW)
                Cursor = System.Windows.Input.Cursors.SizeNESW;
            else
            {
                // Offset of the cursor inside the border; CanvasMouseMove subtracts it to keep the
                // box under the same point of the cursor.
                relativeControlPosition = Mouse.GetPosition(b);

            }

            ((BoxEntity)((Border)sender).Tag).MouseDoubleClick(DateTime.Now);
            
        }

        /// <summary>
        /// Ends a drag and stores the final height under the current expanded or collapsed state
        /// before redrawing. Nothing happens without a selected box.
        /// </summary>
        private void BorderMouseButtonUp(object sender, MouseButtonEventArgs e)
        {


            if (selectedBox == null)
                return;

            isDragging = false;
            Cursor = System.Windows.Input.Cursors.Arrow;
            // selectedBox was set by the press on a border drawn in the latest pass, so it is a
            // key in borderDictionary.
            BoxEntity box = borderDictionary[selectedBox];
            Cursor = System.Windows.Input.Cursors.Arrow;

            if (box.FieldsVisible)
                box.height_expanded = box.Height;
            else
                box.height_collapsed = box.Height;
            DrawEverything();
        }

        #endregion
        #endregion
        #region drawcontrols
        /// <summary>
        /// Builds one box as a Border holding a title row (expand/collapse image and table name)
        /// above a column list, shown only when fields are visible. It hooks the mouse handlers,
        /// registers the Uid in borderDictionary and places the box at Left/Top on the canvas. Any
        /// exception marks the box disabled, and DrawEverything then skips it.
        /// </summary>
        public void DrawBoxEntity(BoxEntity boxEntity)
        {
            try
            {
                // Uid carries the table name, which is the selectedBox key; Tag carries the box,
                // which the mouse handlers read back.
                Border b = new Border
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
                Thickness TableSpace = new Thickness(0);
                StackPanel sp = new StackPanel
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    Margin = TableSpace,
                    Orientation = System.Windows.Controls.Orientation.Vertical
                };

                StackPanel titlePanel = new StackPanel
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Margin = TableSpace,
                    Orientation = System.Windows.Controls.Orientation.Horizontal
                };

                Label tableNameLabel = new Label
                {
                    Content = boxEntity.Name.Replace("_", "__"),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    FontWeight = FontWeights.Bold,
                    Margin = TableSpace,
                    Padding = TableSpace
                };

                StackPanel fieldsPanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    Margin = TableSpace
                };

                // The image shows the action a click performs: collapse while fields are shown,
                // expand while hidden.
                ImageSource collapseexpand = boxEntity.FieldsVisible ? uVisStudio.Properties.Resources.treeview_collapse.GetImage() : uVisStudio.Properties.Resources.treeview_expand.GetImage();
                Image collapseexpandimage = new Image
                {
                    Stretch = System.Windows.Media.Stretch.None,
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(2),            
                    Source = collapseexpand
                };
                
                collapseexpandimage.MouseLeftButtonDown += ExpandButtonClicked;
                collapseexpandimage.MouseEnter += MouseEnterExpandButtonBoxEntity;
                collapseexpandimage.MouseLeave += MouseExitExpandButtonBoxEntity;
                //ref Title mouse handlers
                b.MouseLeftButtonDown += BorderMouseLeftButtonDown;
                b.MouseUp += BorderMouseButtonUp;
                b.MouseMove += BorderMouseHoverMargin;
                b.MouseLeave += BorderMouseHoverExit;
                b.Opacity = 0.9;

                b.Child = sp;

                titlePanel.Children.Add(collapseexpandimage);
                titlePanel.Children.Add(tableNameLabel);

                sp.Children.Add(titlePanel);
                
                sp.Children.Add(fieldsPanel);
                
                // Add throws if the Uid is already present; the catch then marks this box
                // disabled.
                borderDictionary.Add(b.Uid, boxEntity);

                if (boxEntity.fieldsVisible)
                {
                    Label pk_field = new Label
                    {
                        Padding = TableSpace,
                        Margin = new Thickness(2),
                        Content = boxEntity.PrimaryKey.Replace("_", "__")
                    };
                    
                    fieldsPanel.Children.Add(pk_field);

                    foreach (String field in boxEntity.Fields)
                    {
                        Label fieldLabel = new Label
                        {
                            Padding = TableSpace,
                            Margin = new Thickness(2),
                            Content = field.Replace("_", "__")
                        };
                        fieldsPanel.Children.Add(fieldLabel);
                    }
                }
                //Add box to the canvas, and set correct position and size.
                Canvas.SetLeft(b, boxEntity.Left);
                Canvas.SetTop(b, boxEntity.Top);


                designerCanvas.Children.Add(b);

            }
            catch (Exception)
            {
                boxEntity.disabled = true;
                Debug.Print("Could not draw box corresponding to table: " + boxEntity.Name);
            }
        }





        #region draw connection points (the black points attached to boxentities where one can draw a connection from/to)
        /// <summary>
        /// Adds a cubic Bezier from (X1,Y1) to (X2,Y2) whose control points sit outward from each
        /// end along that end's side, each min(|dx|,|dy|) away. E.g. (0,0) leaving Right to
        /// (100,40) entering Left gives distance 40, with control points (40,0) and (60,40), so the
        /// curve leaves and enters square to the box edges. Returns the geometry.
        /// </summary>
        private PathGeometry DrawLine(Canvas canvas, double X1, double Y1, double X2, double Y2, PointPosition fromPosition, PointPosition toPosition, System.Windows.Media.Color color)
        {
            double distX = Math.Abs(X2 - X1);
            double distY = Math.Abs(Y2 - Y1);
            double distDifference = Math.Min(distX, distY);

            Point sPoint = new Point();
            if (fromPosition == PointPosition.Left)
                sPoint = new Point(X1 - distDifference, Y1);
            else if (fromPosition == PointPosition.Right)
                sPoint = new Point(X1 + distDifference, Y1);
            else if (fromPosition == PointPosition.Top)
                sPoint = new Point(X1, Y1 - distDifference);
            else if (fromPosition == PointPosition.Bottom)
                sPoint = new Point(X1, Y1 + distDifference);

            Point dPoint = new Point();
            if (toPosition == PointPosition.Left)
                dPoint = new Point(X2 - distDifference, Y2);
            else if (toPosition == PointPosition.Right)
                dPoint = new Point(X2 + distDifference, Y2);
            else if (toPosition == PointPosition.Top)
                dPoint = new Point(X2, Y2 - distDifference);
            else if (toPosition == PointPosition.Bottom)
                dPoint = new Point(X2, Y2 + distDifference);

            // The control points come from the two side offsets computed above; the final true
            // makes the segment stroked.
            BezierSegment seg1 = new BezierSegment(sPoint, dPoint, new Point(X2, Y2), true);

            PathSegmentCollection psc = new PathSegmentCollection();
            psc.Add(seg1);

            PathFigure pf = new PathFigure { Segments = psc, StartPoint = new Point(X1, Y1) };

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);

            PathGeometry pg = new PathGeometry { Figures = pfc };

            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path { Data = pg, Stroke = new SolidColorBrush(color), StrokeThickness = connectorThickness };
            canvas.Children.Add(path);
            return pg;
        }


        /// <summary>
        /// Joins the closest pair of connection points, one on each box, more than 15 units apart;
        /// if no pair qualifies, the first point of each box is used. Each end is pulled out from
        /// the box by 4 units for a "one" end or 10 for a "many" end, leaving room for the marker.
        /// Then it draws the markers and removes the used points so the next relation takes other
        /// points.
        /// </summary>
        private void DrawClosestConnectionWithConnectionPoints(Relation relation)
        {
            double minLength = Double.MaxValue;
            double minDistance = 15; //The minimum length between two lines.
            BoxEntity source = relation.Source;
            BoxEntity sink = relation.Sink;
            // Indexing [0] requires at least one remaining connection point on each box.
            BoxEntityPoint sourceEntityPoint = source.ConnectionPoints[0];
            BoxEntityPoint sinkEntityPoint = sink.ConnectionPoints[0];

            foreach (BoxEntityPoint be1 in source.ConnectionPoints)
            {
                Point circle1Centre = be1.Point;
                foreach (BoxEntityPoint be2 in sink.ConnectionPoints)
                {
                    Point circle2Centre = be2.Point;
                    double length = Math.Sqrt(Math.Pow(circle2Centre.X - circle1Centre.X, 2) + Math.Pow(circle2Centre.Y - circle1Centre.Y, 2));
                    if (length < minLength && length > minDistance) //make sure that no lines are too close.
                    {
                        minLength = length;
                        sourceEntityPoint = be1;
                        sinkEntityPoint = be2;
                    }
                }
            }
            Point startPoint = sourceEntityPoint.Point;
            Point endPoint = sinkEntityPoint.Point;

            double X2 = endPoint.X;
            double Y2 = endPoint.Y;

            double X1 = startPoint.X;
            double Y1 = startPoint.Y;

            int lineToCircleSpace = circleSize / 2;
            // Source end counts as "many" for manyone and manymany.
            if (relation.RelationType == RelationType.manyone || relation.RelationType == RelationType.manymany)
                lineToCircleSpace = 10;
            else
                lineToCircleSpace = circleSize / 2;
            if (sourceEntityPoint.PointPosition == PointPosition.Left)
                X1 -= lineToCircleSpace;
            if (sourceEntityPoint.PointPosition == PointPosition.Top)
                Y1 -= lineToCircleSpace;
            if (sourceEntityPoint.PointPosition == PointPosition.Right)
                X1 += lineToCircleSpace;
            if (sourceEntityPoint.PointPosition == PointPosition.Bottom)
                Y1 += lineToCircleSpace;

            // Sink end counts as "many" for onemany and manymany.
            if (relation.RelationType == RelationType.onemany || relation.RelationType == RelationType.manymany)
                lineToCircleSpace = 10;
            else
                lineToCircleSpace = circleSize / 2;
            if (sinkEntityPoint.PointPosition == PointPosition.Left)
                X2 -= lineToCircleSpace;
            if (sinkEntityPoint.PointPosition == PointPosition.Top)
                Y2 -= lineToCircleSpace;
            if (sinkEntityPoint.PointPosition == PointPosition.Right)
                X2 += lineToCircleSpace;
            if (sinkEntityPoint.PointPosition == PointPosition.Bottom)
                Y2 += lineToCircleSpace;

            // The highlight is chosen by matching source and sink, not by object identity.
            if (selectedRelation != null && selectedRelation.Sink == relation.Sink && selectedRelation.Source == relation.Source)
                DrawLine(designerCanvas, X1, Y1, X2, Y2, sourceEntityPoint.PointPosition, sinkEntityPoint.PointPosition, connectorColor_selected);
            else
                DrawLine(designerCanvas, X1, Y1, X2, Y2, sourceEntityPoint.PointPosition, sinkEntityPoint.PointPosition, connectorColor);
            // Must run before the removals below, while the chosen points are still in both lists.
            // It repeats the nearest-pair search without the 15-unit floor and removes the points
            // it marks.
            DrawConnectionPoints(relation); //DOT NOT MOVE! neither remove from here!
            source.ConnectionPoints.Remove(sourceEntityPoint);
            sink.ConnectionPoints.Remove(sinkEntityPoint);           
        }

        /// <summary>
        /// Finds the nearest pair of remaining points on the two boxes, draws a crow's foot or a
        /// dot at each according to the relation type, and removes both points from their boxes.
        /// </summary>
        private void DrawConnectionPoints(Relation relation)
        {
            double minLength = Double.MaxValue;
            BoxEntity source = relation.Source;
            BoxEntity sink = relation.Sink;
            BoxEntityPoint sourceEntityPoint = source.ConnectionPoints[0];
            BoxEntityPoint sinkEntityPoint = sink.ConnectionPoints[0];

            foreach (BoxEntityPoint be1 in source.ConnectionPoints)
            {
                Point circle1Centre = be1.Point;
                foreach (BoxEntityPoint be2 in sink.ConnectionPoints)
                {
                    Point circle2Centre = be2.Point;
                    double length = Math.Sqrt(Math.Pow(circle2Centre.X - circle1Centre.X, 2) + Math.Pow(circle2Centre.Y - circle1Centre.Y, 2));
                    if (length < minLength)
                    {
                        minLength = length;
                        sourceEntityPoint = be1;
                        sinkEntityPoint = be2;
                    }
                }
            }
            bool manySide = false;
            if (relation.RelationType == RelationType.manymany || relation.RelationType == RelationType.manyone)
                manySide = true;
            DrawPoint(sourceEntityPoint, manySide);
            if (relation.RelationType == RelationType.onemany || relation.RelationType == RelationType.manymany)
                manySide = true;
            else
                manySide = false;
            DrawPoint(sinkEntityPoint, manySide);
            source.ConnectionPoints.Remove(sourceEntityPoint);
            sink.ConnectionPoints.Remove(sinkEntityPoint);
        }

        /// <summary>
        /// Draws a "many" end as three strokes fanning from the point, or a "one" end as a filled
        /// circle. Both sit on the outer side of the box edge named by the point's position.
        /// </summary>
        private void DrawPoint(BoxEntityPoint entityPoint, bool many)
        {
            Point point = entityPoint.Point;
            int rotationAngle = 0;
            int offsetTranslateX = 0, offsetTranslateY = 0;
            // Rotation turns the top-edge shape to face the point's side; the translation then
            // moves it 10 units outward from that edge.
            if (entityPoint.PointPosition == PointPosition.Top)
            {
                rotationAngle = 0;
                offsetTranslateY = -10;
            }
            else if (entityPoint.PointPosition == PointPosition.Right)
            {
                rotationAngle = 90;
                offsetTranslateX = 10;
            }
            else if (entityPoint.PointPosition == PointPosition.Bottom)
            {
                rotationAngle = 180;
                offsetTranslateY = 10;
            }
            else if (entityPoint.PointPosition == PointPosition.Left)
            {
                rotationAngle = 270;
                offsetTranslateX = -10;
            }

            if (many == true)
            {
                // Strokes start at the point and run 10 units in +Y, spreading by 5 on each side.
                // After the rotation and outward shift the fork tip points away from the box and
                // its three feet touch the edge; e.g. on Top the tip lands at y-10 and the feet at
                // y.
                Line centerStroke = new Line();
                centerStroke.X1 = point.X;
                centerStroke.Y1 = point.Y;
                centerStroke.X2 = point.X;
                centerStroke.Y2 = point.Y + 10;
                centerStroke.Stroke = connectorBrush;
                centerStroke.StrokeThickness = connectorThickness;

                Line leftStroke = new Line();
                leftStroke.X1 = point.X;
                leftStroke.Y1 = point.Y;
                leftStroke.X2 = point.X - 5;
                leftStroke.Y2 = point.Y + 10;
                leftStroke.Stroke = connectorBrush;
                leftStroke.StrokeThickness = connectorThickness;

                Line rightStroke = new Line();
                rightStroke.X1 = point.X;
                rightStroke.Y1 = point.Y;
                rightStroke.X2 = point.X + 5;
                rightStroke.Y2 = point.Y + 10;
                rightStroke.Stroke = connectorBrush;
                rightStroke.Stroke = connectorBrush;
                rightStroke.StrokeThickness = connectorThickness;

                System.Windows.Media.TranslateTransform offsetTranslate = new System.Windows.Media.TranslateTransform(offsetTranslateX, offsetTranslateY);
                // Rotating about the shared start point keeps the fork anchored to the connection
                // point; it is rotated first, then shifted.
                System.Windows.Media.RotateTransform rotate = new System.Windows.Media.RotateTransform(rotationAngle, leftStroke.X1, leftStroke.Y1);
                System.Windows.Media.TransformGroup transforms = new System.Windows.Media.TransformGroup();
                transforms.Children.Add(rotate);
                transforms.Children.Add(offsetTranslate);

                leftStroke.RenderTransform = transforms;
                centerStroke.RenderTransform = transforms;
                rightStroke.RenderTransform = transforms;

                designerCanvas.Children.Add(centerStroke);
                designerCanvas.Children.Add(leftStroke);
                designerCanvas.Children.Add(rightStroke);
            }

            else if (many == false)
            {
                Ellipse ellipse = new Ellipse();
                ellipse.StrokeThickness = connectorThickness;
                ellipse.Stroke = connectorBrush;
                ellipse.Fill = connectorBrush;
                ellipse.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                ellipse.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                ellipse.Width = circleSize;
                ellipse.Height = circleSize;

                // The centre moves half the offset outward, then back by half the circle size.
                // E.g. on Top, offset -10 gives y - 5 + 4 = y - 1, so the dot sits just outside
                // the edge. The offset halves are integer divisions.
                positionEllipse(ellipse, ellipse.Width, ellipse.Height, point.X + offsetTranslateX / 2 + (offsetTranslateX < 0 ? (circleSize / 2) : (offsetTranslateX > 0 ? -circleSize / 2 : 0)), point.Y + offsetTranslateY / 2 + (offsetTranslateY < 0 ? (circleSize / 2) : (offsetTranslateY > 0 ? -circleSize / 2 : 0)));

                designerCanvas.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// Places the ellipse through its Margin, top-left = centre minus half the size. It has no
        /// Canvas.Left or Canvas.Top, so the margin is measured from the canvas origin.
        /// </summary>
        private void positionEllipse(Ellipse ellipse, double width, double height, double desiredCenterX, double desiredCenterY)
        {
            double halfWidth = width / 2;
            double halfHeight = height / 2;
            double left = desiredCenterX - halfWidth;
            double top = desiredCenterY - halfHeight;
            ellipse.Margin = new Thickness(left, top, 0.0, 0.0);
        }

        /// <summary>
        /// Small clickable square for choosing a relation; clicking it makes that relation the
        /// owner's selectedRelation, which the next redraw highlights.
        /// </summary>
        public class RelationSelector
        {
            Relation relation;
            Point position; //This is the center of the line that has to be clicked upon.            
            bool isSource;
            VisualDatamapUC datamap;
            public RelationSelector(Relation rel, Point position_center, bool isSource, VisualDatamapUC datamap)
            {
                relation = rel;
                position = position_center;
                this.isSource = isSource;
                this.datamap = datamap;
            }

            public void ClickMe(object sender, MouseButtonEventArgs e) { 
                // Only records the choice; the highlight appears on the next DrawEverything.
                datamap.selectedRelation = relation;    
            }

            /// <summary>
            /// Adds a 10 by 10 white square with a tomato border, centred on position by the 5-unit
            /// shift, directly to the owner's canvas.
            /// </summary>
            public void Draw()
            {
                Border clickme = new Border
                {
                    Name = this.ToString() + (isSource.ToString()).ToLower(),
                    Width = 10,
                    Height = 10,
                    Background = System.Windows.Media.Brushes.White,
                    CornerRadius = new CornerRadius(0),
                    BorderBrush = System.Windows.Media.Brushes.Tomato,
                    BorderThickness = new Thickness(1),
                    Tag = this
                };
                clickme.MouseLeftButtonDown += ClickMe;
                datamap.designerCanvas.Children.Add(clickme);
                Canvas.SetLeft(clickme, position.X-5);
                Canvas.SetTop(clickme, position.Y-5);
            }

        }


        #endregion
        #endregion

    }
}
