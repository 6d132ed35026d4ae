using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisTool;
using System.Linq;
namespace DataLayer.interaction
{
    /// <summary>
    /// Class represents the NumericAxisLine.
    /// NumericAxisLine consists of:
    ///                             1) Tick Mark Label  - text under each Tick Mark
    ///                             2) Tick Mark        - Shape objects that are separated by a steady pattern
    ///                             3) From A-B         - A big line that represents the line from A to B.
    /// The direction of the line is determined by the user of the class - possible values [Vertical, Horizontal]        
    /// </summary>
    public class NumericAxis : Shape
    {
        
        public event System.EventHandler LocationChange;

        /// <summary>
        ///gets/sets the axis color
        ///</summary>
        private Color color;
        public Color Color
        {
            get {
                return color;
            }
            set {
                color = value;
                // Only the first colour set also becomes drawingColor.
                if (!init)
                {
                    drawingColor = color;
                    init = true;
                }
            }
        }

        public DirectionType Direction;
        public List<double> Pattern;
        public double MaxValue;
        public double MinValue;
        public double MinUnitWidth;
        private double extraUnit;
        private double numberOfUnits = 0;


        public int ExtendingTickLength = 0;
        public int TickMarkLabelExtra = 0;
        /// <summary>
        /// Gets the final calculateion of unit width
        /// </summary>
        public double UnitWidth
        {
            get { return unitWidth; }

        }
        private double unitWidth;


        /// <summary>
        /// Gets the final calculateion of the zoom factor
        /// </summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
        }
        public double zoomFactor;

        /// <summary>
        /// Gets the calculated tick marks
        /// </summary>
        public DataTable TickMarks
        {
            get { return tickMarks; }
        }

        /// <summary>
        /// gets/sets Length
        /// </summary>
        public int Length;


        /// <summary>
        /// 
        /// Calculation Part
        /// 
        /// Objective - Determining Range between min and max 
        /// 1) Finding the range or Evaluate
        /// 2) Find Tick Marks - in MutTickMarks function
        /// 3) FInd Label - this can be done along side the previous function
        /// </summary>
        public void Evaluate()
        {
            int i = 0;
            double root = 10;
            double range = MaxValue - MinValue;
            double unitCount = 0;
            double width = 0, finalWidth = 0;
            bool StopSign = false;
            bool OriginalWidth = false;
            if (range == 0 || MinUnitWidth == 0)
            {
                tickMarks.Clear();
                return;
            }
            // The first pass divides each pattern step by powers of ten, starting from the largest
            // step, and keeps the last step whose units still fit within Length. For example, with
            // range 100, step 5/10 = 0.5, 200 units and MinUnitWidth 2, the 400 pixels needed fail
            // for Length 300.
            while (true)
            {
                i = Pattern.Count - 1;
                for (; i >= 0; i--)
                {
                    unitCount = range / (Pattern[i] / root);
                    width = unitCount * MinUnitWidth;
                    finalWidth = (Length / width) * 100;
                    if (finalWidth < 100)
                    {
                        StopSign = true;
                        break;
                    }
                    zoomFactor = Pattern[i] / root;
                    numberOfUnits = unitCount;
                    OriginalWidth = true;
                }
                if (StopSign)
                    break;
                else
                    root *= 10;
            }

            //if the value between min and max that fits into the pattern is > minWidth

            i = 0;
            StopSign = false;
            root = 1;
            // When no divided step fits, the second pass multiplies the steps by powers of ten and
            // takes the first step whose units fit in Length.
            if (!OriginalWidth)
                while (true)
                {
                    i = 0;
                    for (; i < Pattern.Count; i++)
                    {
                        unitCount = range / (Pattern[i] * root);
                        width = unitCount * MinUnitWidth;
                        finalWidth = (Length / width) * 100;
                        if (finalWidth >= 100)
                        {
                            zoomFactor = Pattern[i] * root;
                            StopSign = true;
                            numberOfUnits = unitCount;
                            break;
                        }
                        zoomFactor = Pattern[i] * root;
                    }
                    if (!StopSign)
                        root *= 10;
                    else
                        break;
                }

            CalculateTickMarks();
        }


        public double Pos(double value)
        {
            if (Direction == DirectionType.Horizontal) return Location.X + ((value - MinValue) / zoomFactor) * unitWidth;
            else return Location.Y - ((value - MinValue) / zoomFactor) * unitWidth;
        }
        public void CalculateTickMarks()
        {
            tickMarks.Clear();
            double value = 0;
            double position = 0;
            // The first tick is the first multiple of the step at or above MinValue. For example,
            // MinValue 7 with step 5 gives 10, while MinValue -7 gives -5.
            value = MinValue - MinValue % ZoomFactor + (MinValue % ZoomFactor > 0 ? ZoomFactor : 0);
            // The leftover length is spread over the units so that they fill Length exactly. For
            // example, Length 300 with 20 units of 10 pixels gives units of 15 pixels.
            extraUnit = (Length - (MinUnitWidth * numberOfUnits)) / numberOfUnits;
            unitWidth = extraUnit + MinUnitWidth;

            while (true)
            {
                if (value >= MinValue && value <= MaxValue)
                {
                    DataRow R = tickMarks.NewRow();
                    // Positions are stored in an int column, so fractional pixel offsets are
                    // rounded by the table.
                    position = ((value - MinValue) / (zoomFactor)) * unitWidth;
                    R["Value"] = value;
                    R["Position"] = position;
                    value += ZoomFactor;
                    tickMarks.Rows.Add(R);
                }
                else
                    break;
            }
        }



        /// <summary>
        /// tickMarks initialization
        /// </summary>
        private DataTable tickMarks;

        /// <summary>
        /// 
        /// Paint Part
        /// 
        /// tickmaks are painted directly nomatter where they position
        /// Objectives
        /// 1) Paint line from A-B
        /// 2) Paint TickMarks and ThickMarkText
        /// </summary>
        /// <param name="e"></param>
        private void paintTickMarks(PaintEventArgs e, Color TickColor)
        {


            for (int i = 0; i < tickMarks.Rows.Count; i++)
            {

                TickMark tickMark = new TickMark();
                ShapeLabel label = new ShapeLabel();
                // Calculate Tick Mark Target Points
                if (Direction == DirectionType.Horizontal)
                {
                    // The position is read back from the int column, so it parses as a whole
                    // number.
                    tickMark.Location = new Point(int.Parse(tickMarks.Rows[i]["Position"].ToString()) + Location.X, Location.Y + 6);
                    tickMark.Direction = DirectionType.Vertical;
                }
                else
                {
                    tickMark.Location = new Point(Location.X - 6, Location.Y - int.Parse(tickMarks.Rows[i]["Position"].ToString()));
                    tickMark.Direction = DirectionType.Horizontal;
                }


                // A fixed length
                tickMark.Length = 8;

                // Extended Ticks if extended line is included
                if (i != 0)
                    tickMark.ExtendingTickLength = ExtendingTickLength;
                else tickMark.ExtendingTickLength = 0;

                // Ticks colors
                tickMark.Color = TickColor;
                tickMark.ExtendingTickColor = System.Drawing.Color.LightGray;

                // overall tick Mark weight
                tickMark.Weight = 1;

                // Hivoring effect
                tickMark.HoverColor = System.Drawing.Color.Green;

                // Ticks label drawing
                if(i!=0) //Avoid lable for label[0]
                    label.Text = tickMarks.Rows[i]["Value"].ToString();
                // Font instantiation
                label.Font = new System.Drawing.Font("Tahoma", 10);

                // TickColor
                label.ForeColor = TickColor;

                label.Left = tickMark.Left;
                label.Top = tickMark.Top - 5;
                if (Direction == DirectionType.Horizontal) label.Angle = 40;
                else label.Left = tickMark.Left + TickMarkLabelExtra;

                //Paint
                tickMark.Paint(e);
                label.Paint(e);
            }
        }
        public override void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                Create(Length, Location.X, Location.Y);
                if (pen == null)
                {
                    pen = new Pen(Color, 1);
                    pen.DashStyle = borderStyle;
                    pen.Width = Weight;
                }
                if (Path != null)
                    if (Path.PointCount != 0)
                        e.Graphics.DrawPath(pen, Path);
                paintTickMarks(e, Color);
            }
        }
        public NumericAxis()
        {

            tickMarks = new DataTable();
            DataColumn valueColumn = new DataColumn("Value", typeof(double));
            DataColumn positionColumn = new DataColumn("Position", typeof(int));
            tickMarks.Columns.Add(valueColumn);
            tickMarks.Columns.Add(positionColumn);
            LocationChange += new System.EventHandler(this.onLocationChanged);

        }
        private Point location;

        /// <summary>
        /// gets/sets shape location
        /// </summary>
        public override Point Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                Create(Length, value.X, value.Y);
                // The event always has at least the handler added in the constructor, so it is
                // never null.
                LocationChange(this, new EventArgs());
            }
        }

        /// <summary>
        /// gets/sets the value of the shape's top
        /// </summary>
        public override int Top
        {
            get
            {
                if (Direction == DirectionType.Vertical)
                    return Location.Y - Length;
                else
                    return Location.Y;
            }
            set
            {

                if (Direction == DirectionType.Vertical)
                    Location = new Point(Location.X, value + Length);
                else
                    Location = new Point(Location.X, value);
            }

        }
        public void Create(int Length, int X, int Y)
        {
            Path = new System.Drawing.Drawing2D.GraphicsPath();
            if (Direction == DirectionType.Horizontal)
                Path.AddLine(X, Y, X + Length, Y);
            else
                if (Direction == DirectionType.Vertical)
                Path.AddLine(X, Y, X, Y - Length);
        }
    }
}
