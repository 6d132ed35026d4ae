using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using VisTool;

namespace DataLayer.interaction
{
	public class HorizontalTimeScale : Control
	{
		private ControlInstance controlInstance = null;
		private List<VisTool.Canvas> extTickCanvasList;
		public TimeScaleCanvas Canvas;
		public List<Border> Borders;
		public HScrollBar ScrollBar;

		/// <summary>
		/// Lazily reads Tag and caches it. A Tag that is not a ControlInstance throws
		/// InvalidCastException. A null Tag is read again on every access, and later changes to a
		/// non-null Tag are ignored.
		/// </summary>
		public ControlInstance ControlInstance
		{
			get 
			{
				if (controlInstance == null)
				{
					controlInstance = (ControlInstance)Tag;
				}
				return controlInstance;
			}
		}
		private bool periodic = false;										//indicates whether the time sale will be presented periodically
		private PeriodicPresentationType periodicPresentation = PeriodicPresentationType.Days;	//the type of periodic presentaion, i.e., days, or hours, etc.
		private int periodicSteps = 1;										//number of units in each type of periodic prensentation
		private int periodLength = 10;										//periodLength indicates the number of units that a period will consist. If P = 10, and DataType = Week, each period will contain 10 weeks
		private DateTime periodStartTime = DateTime.Now;						//indicates when the first period starts (e.g. if periodStartTime = 19/10/2009, the first interval of the first period will start at that date)
		private DateTime periodEndTime = DateTime.Now;							//indicates when the first period ends (e.g., if periodEndTime = 21/10/2009, the first interval of the first period will end at that date)
		private Color extLargeTickColor = Color.LightGray;								//color of the extended large tick marks
		private Color extSmallTickColor = Color.LightGray;								//color of the extended small tick marks
		private int extSmallTickWeight = 0;									//the weight of the small tick mark lines. Set to 0 if the small tick marks should not be shown
		private int extLargeTickWeight = 1;									//the weight of the large tick mark lines. Set to 0 if the large tick marks should not be shown
		private System.Drawing.Drawing2D.DashStyle extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.Dot;	//the small tick marks’ style
		private System.Drawing.Drawing2D.DashStyle extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.Dot;	//the large tick marks’ style
		public Boolean AutoScroll = false;									//For future possible developments
		public Boolean CanvasAdjustment = true;								//For future possible developments. This will indicate whether time scale shoul calculate the adaptive canvas size, intervals' size , etc.
		private List<DateTime> borderValues = new List<DateTime>();				//indicates the time values upon which the intervals will be defined. (e.g. borderValues[int] = {1980, 1990, 2000} for three borders indicating two intervals, 1980 to 1990, 1990 to 2000)
		private List<int> borderPixels = new List<int>();					//indicates the pixel values of intervals’ borders (e.g. borderPixels[int] = {25, 35, 75} indicates that there will be two intervals’ boundaries falling at pixels 35, and 75)
		private bool autoScrollAdjust = true;								//If this value is true, the scrollbar will adjust itself when the user drags across the first or last borders so that there is no blank area unless the canvas’ width is less than the frame’s width.
		private Color tagColor = Color.Black;								//the color of the tags drawn through period intervals
		private List<Color> backColors = new List<Color>();					//the list of back colors of the timescale’s intervals.
		private Color defaultBackColor = Color.White;						//the default back color of intervals
		private Color borderColor  = Color.Gray;								//the bordercolor of the frame
		private Color smallTagColor = Color.Black;							//the color of the small tags
		private Color largeLabelColor = Color.Black;							//the color of the labels of large tags
		private Color smallLabelColor = Color.Black;							//the color of the labels of the small tags
		private Font largeTagFont = new Font("Arial", 8, FontStyle.Regular);		//the font of the labels of large tags.
		private Font smallTagFont = new Font("Arial", 7, FontStyle.Regular);		//the font of the labels of small tags
		private string unableToShowText  = "...";							//the text the timescale shows when the available space for a time period is insufficient
		private int secondLevelLargeTagHeight = 20;							//the height of large tags when some small tags are also drawn in the timescale along with them. In this case, the height gets increased so that the large tags do not overlap with small ones.
		private int smallNonLabelTagHeight  = 4;								//the height of the ticks associated with the small tags if they had no labels.
		private int largeTagHeight = 13;										//the height of large tags
		private int smallTagHeight = 9;										//the height of small tags if they had labels
		private int scrollBarHeight = 10;										//the height of the timescale scrollbar
		private int minIntervalWidth = 10;									//the interval's width can't be smaller than this value when the user is dragging or resizing intervals.
		public bool IsDesignMode
		{
			get { return DesignMode; }
		}

		public event EventHandler BordersChanging;

		public event EventHandler BordersChanged;
		
		[System.ComponentModel.Description("The width of the canvas.  If it is larger than the frame’s, a horizontal scrollbar will be shown to help the user scroll the canvas. The CanvasWidth property changes dynamically. Hence, it’s a read only property.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Behavior")]
		public int CanvasWidth
		{
			get { return Canvas.CalculateCanvasWidth();}
		}

		
		/*Border Boundary – Values – The time values of borders. The values have to be defined in an ascending manner. Otherwise, a TimeScaleException will be generated.  If less than 2 borders’ values are defined, a TimeScaleException will also be generated. */
		#region BorderValues
		[System.ComponentModel.Description("The time values of borders. The values have to be defined in an ascending manner. Otherwise, a TimeScaleException will be generated.  If less than 2 borders’ values are defined, a TimeScaleException will also be generated.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Behavior")]
		public List<DateTime> BorderValues
		{
			get 
			{
                // Reading this property overwrites the stored list with the canvas state first, so
                // a list obtained earlier and kept by the caller is changed in place.
                readBordersFromCanvas(); 
				return borderValues;
			}
			set 
			{
				borderValues = value;
				AdjustBorderVals();
                CanvasAdjustment = true;
			}
		}
		#endregion


		
		/*Pixel Position of Borders – Border Position or Pixel Value- Indicates the horizontal pixel position of borders. If not defined, each interval will have a width value equals to MinWidth). */
		#region BorderPixels
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The pixel values of borders. These values denote the horizontal position of the DateTime values defined in BordersVal. The BordersPx values should be defined in an ascending manner. Otherwise, the right border will be equal to the left border+ the MinIntervalWidth.  If the number of BordersPx is less than number of BordersVal, the remaining BordersPx values will be defined in such a way that intervals have a width value equals to MinIntervalWidth. ")]
		[System.ComponentModel.Category("Behavior")]
		public List<int> BorderPixels
		{
			get 
			{
				readBordersFromCanvas(); 
				return borderPixels;
			}
			set 
			{
				if (value != null)
				{
					borderPixels = value;
					AdjustBorderPxs(); 
				}
			}
		}

		/// <summary>
		/// Compares element by element in order. Null or a different length counts as unequal.
		/// </summary>
		private bool IsEqualToBorderPx(List<int> newBorderPx)
		{
			if (newBorderPx == null)
				return false; 

			if (newBorderPx.Count != borderPixels.Count)
				return false;

			for(int i = 0; i < newBorderPx.Count; i++)
			{
				if (newBorderPx[i] != borderPixels[i])
					return false;
			}
			return true;
		}

		private bool IsEqualToBorderVal(List<DateTime> newBorderVal)
		{
			if (newBorderVal == null)
				return false; 

			if (newBorderVal.Count != borderValues.Count)
				return false;

			for (int i = 0; i < newBorderVal.Count; i++)
			{
				if (newBorderVal[i] != borderValues[i])
					return false;
			}
			return true;
		}
		#endregion
				
		/*The current scrollar max value – This property is used the user changes the value of the scrollbar. ScrollBarMaxValue = ScrollBarMax – LargeChange + 1. This equalition is defined by Windows.*/
		#region ScrollBarMaxValue
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Description("The scroll bar max value")]
		public int ScrollBarMaxValue
		{
			get
			{
				// Windows lets the thumb reach only Maximum - LargeChange + 1. For example Maximum
				// 999 and LargeChange 600 give 400.
				return ScrollBar.Maximum - ScrollBar.LargeChange + 1;
			}
		}
		#endregion
		
		
        #region AutoScrollAdjust
        [System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("If this value is true, the scrollbar will adjust itself when the user drags across the first and last borders so that there is no blank area unless the canvas’ width is less than the frame’s width.")]
		[System.ComponentModel.Category("Behavior")]
        public bool AutoScrollAdjust
		{
            get { return autoScrollAdjust; }
			set 
			{ 
				// Without a ControlInstance in Tag, this setter and the ones below silently ignore
				// the assigned value.
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("AutoScrollAdjust"))
                        autoScrollAdjust = value; 
			}
		}
		#endregion

		#region TagColor
		[System.ComponentModel.Description("The color of the tags drawn in the timescale. The default value is Black.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public Color TagColor
		{
			get { return tagColor; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("TagColor"))
					{
						bool c = false; 
						tagColor = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion
		
		
		//Property: BackColors
		//Gets/sets the list of back colors of the interval.
		//several interval can have a similar color in the list. The list is defined in an ascending manner. 
		#region BackColors
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The list of back colors of the timescale’s intervals.")]
		[System.ComponentModel.Category("Appearance")]
		public List<Color> BackColors
		{
			get { return backColors; }
			set 
			{
				if (value != null)
				{
					backColors = value;
					adjustBackColors();
					if (DesignMode)
						Invalidate(true);
				}
			}
		}
		#endregion

		#region DefaultIntervalBackColor
		[System.ComponentModel.Description("The default back color of intervals")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public Color DefaultIntervalBackColor
		{
			get { return defaultBackColor; }
			set 
            {
                bool c = false; 
				defaultBackColor = value; 
				if (DesignMode) Invalidate(true);
			}
		}
		#endregion

		#region BorderColor
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The color of the frame border. The default value is Gray.")]
		[System.ComponentModel.Category("Appearance")]
		public Color BorderColor
		{
			get { return borderColor; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("BorderColor"))
					{
						bool c = false; 
						borderColor = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region SmallTagColor
		[System.ComponentModel.Description("The color of small tags. The default value is Black.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public Color SmallTagColor
		{
			get { return smallTagColor; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("SmallTagColor"))
					{
						bool c = false; 
						smallTagColor = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region LargeLabelColor
		[System.ComponentModel.Description("The color of large tags’ labels. The default value is Black.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public Color LargeLabelColor
		{
			get { return largeLabelColor; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("LargeLabelColor"))
					{
						bool c = false; 
						largeLabelColor = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region SmallLabelColor
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The color of small tags’ labels. The default value is Black.")]
		[System.ComponentModel.Category("Appearance")]
		public Color SmallLabelColor
		{
			get { return smallLabelColor; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("SmallLabelColor"))
					{
						bool c = false; 
						smallLabelColor = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region LargeTagFont
		[System.ComponentModel.Description("The font of large tags. The default value is: Arial,8,Regular")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public Font LargeTagFont
		{
			get { return largeTagFont; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("LargeTagFont"))
					{
						if (value != null)
						{
							largeTagFont = value; 
							if (DesignMode) Invalidate(true);
						}
					}
			}
		}
		#endregion

		#region SmallTagFont
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The font of small tags. The default value is:  Arial,7,Regular")]
		[System.ComponentModel.Category("Appearance")]
		public Font SmallTagFont
		{
			get { return smallTagFont; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("SmallTagFont"))
					{
						if (value != null)
						{
							smallTagFont = value; 
							if (DesignMode) Invalidate(true);
						}
					}
			}
		}
		#endregion

		#region UnableToShowText
		[System.ComponentModel.Description("The text the timescale shows when the available space for a time period is insufficient. The default value is “…”")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Appearance")]
		public string UnableToShowText
		{
			get { return unableToShowText; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("UnableToShowText"))
					{
						if (value != null)
						{
							unableToShowText = value; 
							if (DesignMode)
								Invalidate(true);
						}
					}
			}
		}
		#endregion

		#region SecondLevelLargeTagHeight
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The height of large tags when small tags are drawn along with them. In this case, the height is increased so that it doesn’t overlap with small tags. The default value is 20.")]
		[System.ComponentModel.Category("Layout")]
		public int SecondLevelLargeTagHeight
		{
			get { return secondLevelLargeTagHeight; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("SecondLevelLargeTagHeight"))
					{
						// Zero is rejected, but negative heights are accepted.
						if (value != 0)
						{
							secondLevelLargeTagHeight = value; 
							if (DesignMode) Invalidate(true);
						}
					}
			}
		}
		#endregion

		#region SmallNonLabelTagHeight
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("The height of small tags when there’s no label assigned to them. The default value is 4.")]
		public int SmallNonLabelTagHeight
		{
			get { return smallNonLabelTagHeight; }
			set 
			{
				if (ControlInstance != null)
					if(ControlInstance.IsAssignable("SmallNonLabelTagHeight"))
					{
						if (value != 0)
						{
							smallNonLabelTagHeight = value; 
							if (DesignMode) Invalidate(true);
						}
					}
			}
		}
		#endregion

		#region LargeTagHeight
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The height of large tags. The default value is 13.")]
		[System.ComponentModel.Category("Layout")]
		public int LargeTagHeight
		{
			get { return largeTagHeight; }
            set
            {
                if (ControlInstance != null && ControlInstance.IsAssignable("LargeTagHeight"))
					if (value != 0)
					{
						largeTagHeight = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region SmallTagHeight
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("The height of small tags when there’s a label assigned to them. The default value is 9.")]
		[System.ComponentModel.Category("Layout")]
		public int SmallTagHeight
		{
			get { return smallTagHeight; }
			set 
			{
                if (ControlInstance != null && ControlInstance.IsAssignable("SmallTagHeight"))
					if (value != 0)
					{
						smallTagHeight = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region ScrollBarHeight
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("The height of timescale scrollbar. The default value is 10")]
		public int ScrollBarHeight
		{
			get { return scrollBarHeight; }
			set 
			{
                if (ControlInstance != null && ControlInstance.IsAssignable("ScrollBarHeight"))
					if (value != 0)
					{
						scrollBarHeight = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion

		#region MinIntervalWidth
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("The interval’s width can’t be smaller than this defined property when the user is dragging or resizing intervals. The default value is 10.")]
		public int MinIntervalWidth
		{
			get { return minIntervalWidth; }
			set 
			{
                if (ControlInstance != null && ControlInstance.IsAssignable("MinIntervalWidth"))
					if (value != 0)
					{
						minIntervalWidth = value; 
						if (DesignMode) Invalidate(true);
					}
			}
		}
		#endregion
		
		public bool Periodic
		{
			get { return periodic; }
			set { periodic = value; }
		}
		
		public PeriodicPresentationType PeriodicPresentation
		{
			get { return periodicPresentation; }
			set { periodicPresentation = value; }
		}

		public int PeriodicSteps
		{
			get { return periodicSteps; }
			set { periodicSteps = value; }
		}

		public int NumberOfUnits
		{
			get 
			{
				// Intervals are built on demand. The unit count of the first interval stands for
				// the whole scale, and 0 is returned when there are still no intervals.
				if (Canvas.Intervals == null || Canvas.Intervals.Count == 0)
					Canvas.AdjustIntervals();
				if (Canvas.Intervals != null)
					if (Canvas.Intervals.Count > 0)
						return Canvas.Intervals[0].TotalUnits();
				return 0;
			}
		}
		
		public int PeriodLength
		{
			get { return periodLength; }
			set { periodLength = value; }
		}

		public DateTime PeriodStartTime
		{
			get { return periodStartTime; }
			set { periodStartTime = value; }
		}

		public DateTime PeriodEndTime
		{
			get { return periodEndTime; }
			set { periodEndTime = value; }
		}

		
		public List<VisTool.Canvas> extTickCanvases
		{
			get { return extTickCanvasList; }
			set
			{
				if (value != extTickCanvasList)
				{
					// A null value throws here, before extTickCanvasList is replaced.
					foreach (VisTool.Canvas c in value)
					{
						// The cast throws when guiInstance is not a Panel. The handler is added
						// but never removed, so assigning the same canvases again in a different
						// list adds a second handler to each panel.
						Panel p = ((Panel)c.guiInstance);
						if (p != null)
							p.Paint += new PaintEventHandler(paintExtTickMarksOnCanvas);
					}
					extTickCanvasList = value;
				}
			}
		}

		public Color extLTickColor
		{
			get { return extLargeTickColor; }
			set { extLargeTickColor = value; }
		}
		
		public Color extSTickColor
		{
			get { return extSmallTickColor; }
			set { extSmallTickColor = value; }
		}
		
		public int extSTickWeight
		{
			get { return extSmallTickWeight; }
			set { extSmallTickWeight = value; }
		}

		public int extLTickWeight
		{
			get { return extLargeTickWeight; }
			set { extLargeTickWeight = value; }
		}

		/// <summary>
		/// The comparison ignores case and surrounding spaces, and any unrecognised name falls back
		/// to Dot. A null value throws NullReferenceException on Trim.
		/// </summary>
		public string extSTickStyle
		{
			get { return extSmallTickStyle.ToString(); }
			set 
			{
				if (string.Compare(value.Trim(), "Solid", true) == 0)
					extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				else if (string.Compare(value.Trim(), "Dash", true) == 0)
					extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				else if (string.Compare(value.Trim(), "DashDot", true) == 0)
					extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
				else if (string.Compare(value.Trim(), "DashDotDot", true) == 0)
					extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
				else 
					extSmallTickStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			}
		}

		public string extLTickStyle
		{
			get { return extLargeTickStyle.ToString(); }
			set
			{
				if (string.Compare(value.Trim(), "Solid", true) == 0)
					extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.Solid;
				else if (string.Compare(value.Trim(), "Dash", true) == 0)
					extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				else if (string.Compare(value.Trim(), "DashDot", true) == 0)
					extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
				else if (string.Compare(value.Trim(), "DashDotDot", true) == 0)
					extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
				else 
					extLargeTickStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			}
		}

		public HorizontalTimeScale()
		{
			DoubleBuffered = true;
			//Set size and visibility
			Borders = new List<Border>();
			BackColor = Color.White;
			ScrollBar = new HScrollBar();									//a scrollbar for the timescale
			Width = 600;													//set the width				
			Height = 50;													//set the height
			ScrollBar.Height = this.ScrollBarHeight;							//set the height of the scrollbar
			ScrollBar.Width = this.Width;									//set the width of the scrollbar
			ScrollBar.Scroll += new ScrollEventHandler(ScrollBar_Scroll);	//added an event handler 
			ScrollBar.MouseUp += new MouseEventHandler(ScrollMouseUp);		//added an event handler
			//Hook local event handlers on Borders_Changing/Borders_Changed events.
			BordersChanging += new EventHandler(onBordersChanging);	
			BordersChanged += new EventHandler(onBordersChanged);
			
			ScrollBar.SmallChange = 1;										//small change of the scrollbar is 1 pixels. Less that timeunits. It will disable the adjustment of the scrollbar through its property.
			// Setting LargeChange to the full width, with Maximum left at its default, means there
			// is no scroll range until the canvas adjusts the scrollbar.
			ScrollBar.LargeChange = this.Width;								//indicates how many big changes the user needs to scroll the whole canvas. By default it won't be possible to scroll since canvas and scrollbar have the same width
			ScrollBar.Minimum = 0;											//the minimum value of the scrollbar.
			BackColors = new List<Color>();									//by default two alternating interval colors will be shown.
			Color backColor1 = Color.FromArgb(255, 192, 255, 255);				//default cyan color
			Color backColor2 = Color.FromArgb(255, 255, 255, 192);				//default yellow color
			// Yellow is added first, so the first interval is yellow and the second cyan.
			BackColors.Add(backColor2);										//by default the first back color is set to yellow
			BackColors.Add(backColor1);										//by default the second back color is set to cyan		

			//Call function to create canvas
			addCanvas();													
		}

		private void ScrollMouseUp(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Draws full-height vertical lines on a linked panel at the same x positions as the
		/// timescale's large and small tags. The positions are pixel offsets within the timescale
		/// canvas, so the lines only match when the panel starts at the same x.
		/// </summary>
		private void paintExtTickMarksOnCanvas(object sender, PaintEventArgs e)
		{
			int H = (sender as Panel).Height;
			
			// The pens are created on every paint and not disposed.
			Pen LargeExtMarkerPen = new Pen(extLargeTickColor);
			LargeExtMarkerPen.Width = extLargeTickWeight;
			LargeExtMarkerPen.DashStyle = extLargeTickStyle;

			Pen SmallExtMarkerPen = new Pen(extSmallTickColor);
			SmallExtMarkerPen.Width = extSmallTickWeight;
			SmallExtMarkerPen.DashStyle = extSmallTickStyle;

			// A weight of 0 hides that kind of line entirely.
			if (extLargeTickWeight > 0)
			{
				foreach (Interval i in Canvas.Intervals)
				{
					if (i.largeTags != null)
					{
						foreach (int x in i.largeTags.Values)
						{
							e.Graphics.DrawLine(LargeExtMarkerPen, x, 0, x, H);
						}
					}
				}
			}

			if (extSmallTickWeight > 0)
			{
				foreach (Interval i in Canvas.Intervals)
				{
					if (i.smallTags != null)
					{
						foreach (int x in i.smallTags.Values)
						{
							e.Graphics.DrawLine(SmallExtMarkerPen, x, 0, x, H);
						}
					}
				}
			}
		}

		private void onBordersChanged(object sender, EventArgs e)
		{
		}
		private void onBordersChanging(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Calls the event directly. The constructor always subscribes a handler, so the event is
		/// never null unless someone removes that handler.
		/// </summary>
		public void FireBordersChanged()
		{
			BordersChanged(this, new EventArgs());
		}
		public void FireBordersChanging()
		{
			BordersChanging(this, new EventArgs());
		}
		
		/// <summary>
		/// Copies the live left and right border of each interval back into borderPixels and
		/// borderValues, so the getters of BorderValues and BorderPixels report positions moved by
		/// dragging or scrolling rather than the values last assigned.
		/// </summary>
		private void readBordersFromCanvas()
		{
			if (Canvas != null)
				if (Canvas.Intervals != null)
				{
					while (Canvas.Intervals.Count > 0 && borderPixels.Count <= Canvas.Intervals.Count)
						borderPixels.Add(0);
					while (Canvas.Intervals.Count > 0 && borderValues.Count <= Canvas.Intervals.Count)
						borderValues.Add(DateTime.MinValue);
					for (int i = 0; i < Canvas.Intervals.Count; i++)
					{
						// Index i + 1 is written on the last interval, so borderPixels and
						// borderValues are first grown to hold at least one entry more than
						// Canvas.Intervals.
						borderPixels[i] = Canvas.Intervals[i].LeftBorder.BorderPx;
						borderValues[i] = Canvas.Intervals[i].LeftBorder.BorderVal;
						if (i == Canvas.Intervals.Count - 1)
						{
							borderPixels[i + 1] = Canvas.Intervals[i].RightBorder.BorderPx;
							borderValues[i + 1] = Canvas.Intervals[i].RightBorder.BorderVal;
						}
					}
				}
		}

		private void addCanvas()
		{
			// The canvas must be created after BackColors and the scrollbar are set up, because
			// the constructor passes this control to it and it reads these properties.
			Canvas = new TimeScaleCanvas(this);								//create a new canvas based on the specifications of this class's properties. Canvas will automatically create intervals and timetags based on these properties. If the behaviour is not customized. 
            Canvas.AdjustIntervals();
			Canvas.Location = new Point(0, 0);								//the position of the canvas start on top of this control
			Controls.Add(ScrollBar);										//add scrollbar as a control
			Controls.Add(Canvas);											//add canvas as a control
			// The scrollbar is only adjusted when intervals exist. With no borders there are no
			// intervals to measure.
			if (Canvas.Intervals.Count != 0)								//if there are intervals created then 
           		Canvas.AdjustScrollBar(false);								//then try to adjust the scrollbar. Only for AutoScrollAdjust functionaltiy.
		}

		protected override void OnChangeUICues(UICuesEventArgs e)
		{
			base.OnChangeUICues(e);
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			// Fires during base construction too, when ScrollBar and Canvas are still null, hence
			// the checks.
			if (ScrollBar != null)
				ScrollBar.Width = Width;										//make scrollbarwidth = the width of the timescale control
			if (Canvas != null)
				if (Canvas.Intervals != null)
					if (Canvas.Intervals.Count != 0)
						Canvas.AdjustScrollBar(true);
				base.OnSizeChanged (e);
		}

		/// <summary>
		/// Copies borderValues onto Borders by index and creates Border objects at pixel 0 for any
		/// extra values. Existing borders beyond borderValues.Count are kept, so the list never
		/// shrinks here.
		/// </summary>
		public void AdjustBorderVals()
		{
			if (Borders == null)
				Borders = new List<Border>();
			for (int i = 0; i < borderValues.Count; i++)
			{
				if (i <= Borders.Count - 1)
				{
					Borders[i].BorderVal = borderValues[i];
				}
				else
				{
					Border border = new Border(borderValues[i], 0, this);
					Borders.Add(border);
				}
			}
			CheckBorders();
		}

		/// <summary>
		/// Same as AdjustBorderVals but for pixels. New borders created here take DateTime.Today as
		/// their value until a value is assigned.
		/// </summary>
		public void AdjustBorderPxs()
		{
			if (Borders == null)
				Borders = new List<Border>();
			for (int i = 0; i < borderPixels.Count; i++)
			{
				if (i <= Borders.Count - 1)
				{
					Borders[i].BorderPx = borderPixels[i];
				}
				else
				{
					Border border = new Border(DateTime.Today, borderPixels[i], this);
					Borders.Add(border);
				}
			}
			CheckBorders();
		}
		
		/// <summary>
		/// Sets value and pixel together for each entry of borderValues. A value with no matching
		/// pixel gets pixel 0, and CheckBorders then lifts it to the left neighbour's position.
		/// Extra entries in borderPixels are ignored.
		/// </summary>
		public void AdjustBorders()
		{
			if (Borders == null)
				Borders = new List<Border>();
			for (int i = 0; i < borderValues.Count; i++)
			{
				int px = 0;
				if (i <= borderPixels.Count - 1)
					px = borderPixels[i];
				if (i <= Borders.Count - 1)
				{
					Borders[i].BorderPx = px;
					Borders[i].BorderVal = borderValues[i];
				}
				else
				{
					Border border = new Border(borderValues[i], px, this);
					Borders.Add(border);
				}
			}
			CheckBorders();
		}

		/// <summary>
		/// Pads BackColors with defaultBackColor when there are fewer colours than intervals.
		/// Intervals number Borders.Count - 1.
		/// </summary>
		private void adjustBackColors()
		{
			if (BackColors.Count < Borders.Count - 1) //if the number of backcolors is smaller than the number of intervals
			{
				// The loop starts at Count - 1 and runs up to Borders.Count. For 3 borders and 1
				// colour it adds 3 entries, which is more than the 2 intervals need. With no
				// borders the test is false and nothing is added.
				for (int i = BackColors.Count - 1; i < Borders.Count; i++)
					BackColors.Add(defaultBackColor);
			}
		}

		/// <summary>
		/// Makes the borders non-decreasing in a single left-to-right pass by pulling any border
		/// that lies before its left neighbour up to that neighbour. For example pixels {25, 10,
		/// 40} become {25, 25, 40}. Each comparison uses the already corrected left border, so a
		/// chain of out-of-order borders is fixed in one pass. Nothing is ever moved left and no
		/// exception is raised.
		/// </summary>
		public void CheckBorders()
		{
			for (int i = 0; i < Borders.Count - 1; i++)
			{
				// Equal positions are allowed, so a corrected interval can end up zero pixels wide
				// or zero time long.
				if (Borders[i].BorderPx > Borders[i+1].BorderPx)
				{
					Borders[i+1].BorderPx = Borders[i].BorderPx;
				}
				if (Borders[i].BorderVal > Borders[i+1].BorderVal)
				{
					Borders[i+1].BorderVal = Borders[i].BorderVal;
				}
			}
		}
				
		public void ShowScrollBar(bool visible)
		{
			if (visible)
				ScrollBar.Visible = true;
			else
				ScrollBar.Visible = false;
		}

		/// <summary>
		/// Intervals are shifted to the new scroll offset before the scrollbar is re-adjusted, and
		/// listeners are notified after that so they read the moved borders.
		/// </summary>
		private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			Canvas.ShiftIntervals(ScrollBar.Value);
			Canvas.AdjustScrollBar(true);
			FireBordersChanged();
		}
		public void SetScrollMax()	
		{
			// Assigning a Value outside Minimum..Maximum throws ArgumentOutOfRangeException, which
			// derives from ArgumentException. The catch therefore leaves the scroll position
			// unchanged instead of failing.
			try
			{
				if (ScrollBar.Visible)
				{
					// This is the highest value a user can reach by dragging. For example Maximum
					// 1000 and LargeChange 600 give 400 here.
					int max = ScrollBar.Maximum - ScrollBar.LargeChange;
					int rightDiff = this.Width - Canvas.LastInterval.RightBorder.BorderPx;						//difference on the right between the last interval and the width of the canvas
					int addedLength = max + rightDiff;
					// A canvas narrower than the control has nothing to scroll, so the view is
					// pinned to the start.
					if (CanvasWidth < this.Width)
						max = ScrollBar.Minimum;
					ScrollBar.Value = max;
					Canvas.ShiftIntervals(max);
					Canvas.AdjustScrollBar(true);
				}
			}
			catch (System.ArgumentException e)
			{
			}
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		
		public void setScrollMin()
		{
			try
			{
				if (ScrollBar.Visible)
				{
					// The intervals are shifted before Value is set. If Value throws, the canvas
					// has already moved.
					int min = ScrollBar.Minimum;
					Canvas.ShiftIntervals(min);
					ScrollBar.Value = min;
					Canvas.AdjustScrollBar(false);
					Canvas.Invalidate();
				}
			}
			catch (System.ArgumentException e)
			{
			}
		}

		public int HPos(DateTime point)
		{
			return Canvas.HPos(point);
		}

		public int RHPos(DateTime point)
		{
			// Adds this control's Left to the canvas position, converting to the parent's
			// coordinates.
			return this.Left + Canvas.HPos(point);
		}

		public DateTime CalculateDateTime(int x)
		{
			return Canvas.CalculateDateTime(x);
		}
	}
}
