/*
 * Provides the visual building blocks for data-driven displays. VLabel is a Label that paints its
 * own text, either rotated as one string or placed one character at a time around a circle or an
 * arc. Each ControlInstance subclass creates either a WinForms control (in guiInstance) or a shape
 * (in Shape, with IsShape set), sets that object's Tag back to the wrapper, and hides the base
 * GuiType and GuiLibrary statics with its own values. In DataLayer.interaction, Border pairs a
 * time value with a pixel position and re-evaluates the intervals that use it when either changes.
 * TreePanel accepts only tree-node children, stacks them vertically and draws a connecting branch
 * line.
 */
using System ;
using System.Collections.Generic;
using System.ComponentModel ;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VisTool
{
	/// <summary>
	/// Every setter below calls Invalidate, so changing any property triggers OnPaint. The
	/// constructor defaults of 90 degrees, Rotate mode and a 15x100 size give vertical text in a
	/// narrow, tall label.
	/// </summary>
	public class VLabel : Label
	{
		private double rotationAngle;
		/// <summary>
		/// Backs the overridden Text property. The override never calls the base setter, so this
		/// field is the only copy that OnPaint reads.
		/// </summary>
		private string text;
		private Orientation textOrientation;
		private Direction textDirection;

		public VLabel()
		{
			rotationAngle = 90;
			textOrientation = Orientation.Rotate;
			this.Size = new System.Drawing.Size(15,100);
		}
		[Description("Rotation Angle"),Category("Appearance")]
		public double RotationAngle
		{
			get{return rotationAngle;}
			set
			{
				rotationAngle = value;
				this.Invalidate();
			}
		}
		[Description("Kind of Text Orientation"),Category("Appearance")]
		public Orientation TextOrientation
		{
			get{return textOrientation;}
			set
			{
				textOrientation = value;
				this.Invalidate();
			}
		}
		[Category("Appearance"),Description("Direction of the Text")]
		public Direction TextDirection
		{
			get{return textDirection;}
			set
			{
				textDirection = value;
				this.Invalidate();
			}
		}
		/// <summary>
		/// Setting Text stores the value and forces a repaint. OnPaint does not call base.OnPaint,
		/// so Label's own text drawing is replaced by the modes below.
		/// </summary>
		[Category("Appearance"),Description("Display Text")]
		public override string Text
		{
			get{return text;}
			set
			{
				text = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Returns early when Text is null. Otherwise it measures the whole string and derives a
		/// circle radius used by the Arc and Circle modes. It then applies one GDI+ transform per
		/// drawn string and resets it afterwards.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (text == null) return;
			Graphics g = e.Graphics;
			StringFormat oFormat = new StringFormat();
			oFormat.Alignment = StringAlignment.Center;
			oFormat.Trimming = StringTrimming.None;

			Brush oFontBrush = new SolidBrush(this.ForeColor);

			// MeasureString runs on the full text. An empty Text gives no characters to draw, and
			// Arc mode then divides by a length of zero.
			float fStringLength = g.MeasureString(text,this.Font).Width;
			float fStringHeight = g.MeasureString(text,this.Font).Height;

			float fCircleRadius = 0;
			// The radius is 90% of half the smaller client side, which keeps the circle inside the
			// control. For the default 15x100 size it is 15*0.9/2 = 6.75 pixels.
			if(this.ClientRectangle.Width<this.ClientRectangle.Height)
			{
				fCircleRadius = this.ClientRectangle.Width*0.9f/2;
			}
			else
			{
				fCircleRadius = this.ClientRectangle.Height*0.9f/2;
			}

			
			switch(textOrientation)
			{
				case Orientation.Arc: //Arc;
					// This is the angle step between characters, in radians: twice the measured
					// width divided by the radius and by the character count. For a string 60 px
					// wide with 6 characters and a radius of 45, the step is 2*60/45/6 ≈ 0.444 rad
					// per character.
					float fAngle = 2*fStringLength / fCircleRadius / text.Length;
					if (textDirection == Direction.Clockwise)
					{
						for (int i= 0; i<text.Length; i++)
						{
							// Character i goes to (r(1-cosθ), r(1-sinθ)), where θ is the arc step
							// times i plus RotationAngle in radians. This is a point on a circle
							// of radius r centred at (r, r). With RotationAngle 0 and i = 0 the
							// point is (0, r), the left edge of that circle. The glyph is then
							// turned by -90 + RotationAngle + θ in degrees. ResetTransform after
							// each character stops translations and rotations from piling up
							// across characters.
							g.TranslateTransform((float)(fCircleRadius*(1-Math.Cos(fAngle*i+rotationAngle/180*Math.PI))),
								(float)(fCircleRadius*(1-Math.Sin(fAngle*i+rotationAngle/180*Math.PI))));
							g.RotateTransform(-90+(float)(rotationAngle) + 180*fAngle*i/(float)Math.PI);
							g.DrawString(text[i].ToString(),this.Font,oFontBrush,0,0);
							g.ResetTransform();
						}
					}
					else
					{
						for (int i= 0; i<text.Length; i++)
						{
							// The counter-clockwise variant uses 1+sin for y and negates the
							// rotation terms, so successive characters step the opposite way round
							// the same circle.
							g.TranslateTransform((float)(fCircleRadius*(1-Math.Cos(fAngle*i+rotationAngle/180*Math.PI))),
								(float)(fCircleRadius*(1+Math.Sin(fAngle*i+rotationAngle/180*Math.PI))));
							g.RotateTransform(-90-(float)(rotationAngle)-180*fAngle*i/(float)Math.PI);
							g.DrawString(text[i].ToString(),this.Font,oFontBrush,0,0);
							g.ResetTransform();
						}
					}
					break;
				case Orientation.Circle://Circle
					if (textDirection == Direction.Clockwise)
					{
						for (int i= 0; i<text.Length; i++)
						{
							// Circle mode spreads the characters over the full circle with a
							// position step of 2π divided by the character count. With 4
							// characters and RotationAngle 0, they sit at 0, 90, 180 and 270
							// degrees, and each glyph turns 90 degrees further than the previous
							// one.
							g.TranslateTransform((float)(fCircleRadius*(1-Math.Cos(2*Math.PI/text.Length*i+rotationAngle/180*Math.PI))),
								(float)(fCircleRadius*(1-Math.Sin(2*Math.PI/text.Length*i+rotationAngle/180*Math.PI))));
							g.RotateTransform(-90+(float)(rotationAngle) + 360/text.Length*i);
							g.DrawString(text[i].ToString(),this.Font,oFontBrush,0,0);
							g.ResetTransform();
						}
					}
					else
					{
						for (int i= 0; i<text.Length; i++)
						{
							g.TranslateTransform((float)(fCircleRadius*(1-Math.Cos(2*Math.PI/text.Length*i+rotationAngle/180*Math.PI))),
								(float)(fCircleRadius*(1+Math.Sin(2*Math.PI/text.Length*i+rotationAngle/180*Math.PI))));
							g.RotateTransform(-90 - (float)(rotationAngle) - 360/text.Length*i);
							g.DrawString(text[i].ToString(),this.Font,oFontBrush,0,0);
							g.ResetTransform();
						}
					}
					break;
				case Orientation.Rotate://Rotate
					// The translation centres the rotated text box in the client area. Take a
					// 15x100 label at 90 degrees with text 60 px wide and 12 px high: sin is 1 and
					// cos is 0, so x = (15+12)/2 = 13.5 and y = (100-60)/2 = 20. Rotating by 90
					// then makes the text run downward over y 20..80, and its height covers x
					// 1.5..13.5, centred on 7.5.
					double angleRadians = rotationAngle/180*Math.PI;
					g.TranslateTransform((this.ClientRectangle.Width+(float)(fStringHeight*Math.Sin(angleRadians))-(float)(fStringLength*Math.Cos(angleRadians)))/2,
						(this.ClientRectangle.Height-(float)(fStringHeight*Math.Cos(angleRadians))-(float)(fStringLength*Math.Sin(angleRadians)))/2);
					g.RotateTransform((float)rotationAngle);
					g.DrawString(text,this.Font,oFontBrush,0,0);
					g.ResetTransform();
					break;
			}
		}
	}

    /// <summary>
    /// Wraps a TextBox, and Value mirrors its text in both directions. Setting Value writes
    /// value.ToString() into the control, so the value must not be null. If the text actually
    /// changes, TextChanged then replaces _value with the string, so setting Value to 5 and reading
    /// it back gives "5".
    /// </summary>
    public class TextboxInstance : ControlInstance
	{
        /// <summary>
        /// `new` hides the ControlInstance static of the same name. Static fields are not virtual,
        /// so the value read depends on which type the access goes through.
        /// </summary>
        public new static string GuiType = typeof(TextBox).ToString();
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public new static bool loadRecords = true;

        private Object _value;
        public Object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                this.guiInstance.Text = _value.ToString();
            }
        }

        public TextboxInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.TextBox();
            guiInstance.Tag = this;
            ((TextBox)this.guiInstance).TextChanged += new EventHandler(TextboxInstance_TextChanged);
        }

        /// <summary>
        /// Keeps _value in step with typing. After any edit, Value returns the control's current
        /// string.
        /// </summary>
        private void TextboxInstance_TextChanged(object sender, EventArgs e)
        {
            _value = ((TextBox)this.guiInstance).Text;
        }
	}

    /// <summary>
    /// Same two-way pattern as TextboxInstance, but for the Checked state. Value is converted with
    /// Convert.ToBoolean: null gives false, numbers give true when non-zero, and strings must read
    /// "True" or "False", otherwise a FormatException propagates from the setter.
    /// </summary>
    public class CheckBox : ControlInstance
    {
        public new static string GuiType = "System.Windows.Forms.CheckBox";
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public new static bool loadRecords = true;

        private Object _value;
        public Object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ((System.Windows.Forms.CheckBox)this.guiInstance).Checked = Convert.ToBoolean(_value);
            }
        }

        public CheckBox(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.CheckBox();
            guiInstance.Tag = this;
            ((System.Windows.Forms.CheckBox)this.guiInstance).CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
        }

        /// <summary>
        /// After the user toggles the box, Value reads back as a bool, whatever type was assigned
        /// before.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _value = ((System.Windows.Forms.CheckBox)this.guiInstance).Checked;
        }
    }

	/// <summary>
	/// A shape wrapper: the spiral is put in Shape and IsShape is set, and guiInstance is left
	/// unset. The concrete spiral is also kept in its own field so the two position methods can
	/// delegate without casting.
	/// </summary>
	public class Spiral : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.Spiral).ToString();
        public static new string GuiLibrary = "ThirdParty";

        private DataLayer.interaction.Spiral spiral;

        public Spiral(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            spiral = new DataLayer.interaction.Spiral();
            this.Shape = spiral;
            this.Shape.Tag = this;
            this.IsShape = true;
        }

		public double PolarVPos(double  linearPoint)
		{
            return spiral.PolarVPos(linearPoint);
		}

		public double PolarHPos(double  linearPoint)
		{
            return spiral.PolarHPos(linearPoint);
		}
	}
  
    public class TrackBar : ControlInstance
    {
        public new static string GuiType = "System.Windows.Forms.TrackBar";
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public new static bool loadRecords = true;

        public TrackBar(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle) 
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.TrackBar();
            guiInstance.Tag = this;
        }
    }

    public class ComboboxInstance : ControlInstance
    {
        /// <summary>
        /// Declares three property specifications: Bottom and Right are read-only, and DataSource
        /// is read-write. Like the other statics, this hides the base field rather than overriding
        /// it.
        /// </summary>
        public new static PropSpec[] propSpecification = new PropSpec[3]{new PropSpec(){PropName = "Bottom", Mode = AccessMode.ReadOnly}, 
                                                                         new PropSpec(){PropName = "Right", Mode = AccessMode.ReadOnly}, 
                                                                         new PropSpec(){PropName = "DataSource", Mode = AccessMode.ReadWrite}};
        public new static string GuiType = "System.Windows.Forms.ComboBox";
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        public ComboboxInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.ComboBox();
            guiInstance.Tag = this;
        }
    }

    public class LabelInstance : ControlInstance
    {
        public new static string GuiType = "System.Windows.Forms.Label";
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        public LabelInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.Label();
            guiInstance.Tag = this;
        }
    }

    /// <summary>
    /// typeof(VLabel) here resolves to the VLabel class defined at the top of this namespace.
    /// </summary>
    public class VLabelInstance : ControlInstance
    {
        public new static string GuiType = typeof(VLabel).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public VLabelInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new VLabel();
            guiInstance.Tag = this;
        }
    }

    public class Button : ControlInstance
    {
        public new static string GuiType = typeof(System.Windows.Forms.Button).ToString();
        public static new string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public Button(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new System.Windows.Forms.Button();
            guiInstance.Tag = this;
        }
	}

    public class PanelInstance : ControlInstance
    {
        public new static string GuiType = typeof(DataLayer.interaction.VisPanel).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public PanelInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new DataLayer.interaction.VisPanel();
            guiInstance.Tag = this;
        }
    }

    /// <summary>
    /// LineWidth sets the pen width used when the connecting line is drawn in the Paint handler.
    /// </summary>
    public class CurvePointInstance : ControlInstance
	{
        public new static string GuiType = typeof(Label).ToString();
        public new static string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        private double lineWidth;
        public double LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

        public CurvePointInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            // The point is a 1x1 control whose own paint draws a line to the previous point.
            // guiInstance is the Label that GuiType names.
            guiInstance = new Label();
            guiInstance.Tag = this;
            guiInstance.Width = guiInstance.Height = 1;
            guiInstance.Paint += new PaintEventHandler(guiInstance_Paint);
        }
        /// <summary>
        /// Draws the segment from this point to the previous instance in the same bundle. It uses
        /// the parent control's graphics, because the 1x1 label's own surface would clip the line.
        /// It is skipped for the first instance (Index 0, which has no predecessor), for hidden
        /// points, and when the parent has no control.
        /// </summary>
        private void guiInstance_Paint(object sender, PaintEventArgs e)
        {
            Control parentInstance = this.Bundle.Parent.guiInstance;
            if (this.guiInstance.Visible && this.Index != 0 && Bundle.Instances.Count > 0 && parentInstance!=null)
            {
                Graphics g = parentInstance.CreateGraphics();
               
                // Each end of the line is the centre of a point control, shifted by the parent's
                // Left and Top. A 1x1 point at (110,50) has centre (110,50), since 1/2 is 0 in
                // integer division. With the parent at (100,20), that centre becomes (10,30).
                Point point1 = new Point(this.guiInstance.Left + this.guiInstance.Width / 2, this.guiInstance.Top + this.guiInstance.Height / 2);
                Point current = new Point(point1.X-parentInstance.Left , point1.Y-parentInstance.Top);

                Point point2 = new Point(this.Bundle.Instances[this.Index-1].guiInstance.Left + this.Bundle.Instances[this.Index-1].guiInstance.Width / 2, this.Bundle.Instances[this.Index-1].guiInstance.Top + this.Bundle.Instances[this.Index-1].guiInstance.Height / 2);
                Point previous = new Point(point2.X - parentInstance.Left, point2.Y - parentInstance.Top);

                // The line takes the point control's BackColor, so colouring a point also colours
                // the segment that ends at it.
                Pen pen = new Pen(new SolidBrush(guiInstance.BackColor), (float)LineWidth);
                g.DrawLine(pen, current, previous);
                g.Dispose();
            }
        }
    }

    public class TimeScaleInstance : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.HorizontalTimeScale).ToString();
        public static new string GuiLibrary = "ThirdParty";

        /// <summary>
        /// Maps a value to a pixel column on the time scale. If Convert.ToDateTime throws, for
        /// example on an unparseable string, the current time is used instead. A null value
        /// converts to DateTime.MinValue and does not fall back.
        /// </summary>
        public int HPos(object time)
        {
            DateTime tim = System.DateTime.Now;
            try
            {
                tim = Convert.ToDateTime(time);
            }
            catch { }
            return ((DataLayer.interaction.HorizontalTimeScale)this.guiInstance).HPos(tim);
        }
        /// <summary>
        /// The inverse of HPos: turns a pixel position back into a DateTime through the scale
        /// control.
        /// </summary>
        public System.DateTime DomainValue(int pos)
        {
            DataLayer.interaction.HorizontalTimeScale x = (DataLayer.interaction.HorizontalTimeScale)this.guiInstance;
            return x.CalculateDateTime(pos);
        }

        public TimeScaleInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new DataLayer.interaction.HorizontalTimeScale();
            guiInstance.Tag = this;
        }

	}

    public class PanelGrid : ControlInstance
    {
        public new static string GuiType = typeof(DataLayer.interaction.PanelGrid).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public PanelGrid(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new DataLayer.interaction.PanelGrid();
            guiInstance.Tag = this;
            DataLayer.interaction.PanelGrid p = (DataLayer.interaction.PanelGrid)guiInstance;
            // Gives the grid control a reference back to this wrapper, alongside the Tag set
            // above. Cell then simply forwards column and row to the control.
            p.controlInstance = this;
        }
        public Canvas Cell(int column, int row)
        {
            DataLayer.interaction.PanelGrid p = (DataLayer.interaction.PanelGrid)guiInstance;
            return p.Cell(column, row);
        }
    }

	public class TreeNodeView : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.TreeNodeView).ToString();
        public static new string GuiLibrary = "ThirdParty";
        public bool RecursiveTemplateAdded=false;

        public TreeNodeView(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new DataLayer.interaction.TreeNodeView();
            guiInstance.Tag = this;
        }
        public void CreateRecursiveTemplates()
        {
            RecordSetExpr RS = this.Bundle.template.DataSource;
            Relationship rel = RS.ParentADOLink;
        }

        /// <summary>
        /// Locates the displayed instance for a related record. It builds a DataTable.Select filter
        /// from the relation's key columns, takes the first matching row of this template's record
        /// set, then searches every bundle of the template for an instance bound to that exact row.
        /// It returns null if no instance matches.
        /// </summary>
        public ControlInstance Find(RecordRef recordRef)
        {
            DataRow childRow=recordRef.Row;
            List<Column> childKeys = new List<Column>();
            // For a MANY relation the ToKeys side identifies the row, and otherwise the FromKeys
            // side does.
            if(recordRef.relation.Cardinality==CardinalityType.MANY)
                childKeys = recordRef.relation.ToKeys;
            else  childKeys =recordRef.relation.FromKeys;
            List<Bundle> bundles = this.Bundle.template.bundles;
            ControlInstance res = null;
            List<ControlInstance> instances = new List<ControlInstance>();
            DataTable table = this.Bundle.template.DataSource.RecordSet;
            string where = "";
                // Key columns are joined with AND. VarChar, VarWChar and WChar values are quoted,
                // with embedded single quotes doubled, and all other values are appended as plain
                // text. Keys Id = 7 and Code = it's give "Id=7 AND Code='it''s'".
                foreach (Column col in childKeys)
                {
                    if (where != "") where += " AND ";
                    where += col.FullName + "=";
                    if (col.Type == System.Data.OleDb.OleDbType.VarChar || col.Type == System.Data.OleDb.OleDbType.VarWChar || col.Type == System.Data.OleDb.OleDbType.WChar)
                    {
                        where += "'";
                        where += Convert.ToString(childRow[col.FullName]).Replace("'", "''");
                        where += "'";
                    }
                    else where += childRow[col.FullName];
                }
            // If no row matches the filter, rows[0] throws IndexOutOfRangeException.
            DataRow[] rows = table.Select(where);
            DataRow row = rows[0];
            foreach (Bundle bundle in bundles)
                if (bundle.Instances!=null) instances.AddRange(bundle.Instances);
            // DataRow does not overload ==, so this is a reference comparison. An instance matches
            // only if it holds the very row object returned by Select.
            foreach (ControlInstance child in instances)
            {
                if (child.Row==row)
                {
                    res=child;
                    break;
                }
            }
            return res;
        }
	}

    public class Canvas : ControlInstance
    {
        public new static string GuiType = typeof(DataLayer.interaction.Canvas).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public Canvas(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            guiInstance = new DataLayer.interaction.Canvas();
            guiInstance.Tag = this;
        }
    }

    /// <summary>
    /// Box, Triangle, Spline, uVisLineInstance, ShapeLabel and Glyph all follow the Spiral pattern:
    /// a shape in Shape, Tag pointing back, IsShape true, and no guiInstance.
    /// </summary>
    public class Box : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.VisBox).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public Box(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.VisBox();
            this.Shape.Tag = this;
            this.IsShape = true;
        }
    }

    public class Triangle : ControlInstance
    {
        public new static string GuiType = typeof(DataLayer.interaction.Triangle).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public Triangle(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.Triangle();
            this.Shape.Tag = this;
            this.IsShape = true;
        }
    }

    public class Spline : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.CurveLine).ToString();
        public static new string GuiLibrary = "ThirdParty";

		public Spline(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.CurveLine();
            this.Shape.Tag = this;
            this.IsShape = true;
        }
	}


	public class uVisLineInstance : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.uVisLine).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public uVisLineInstance(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.uVisLine();
            this.Shape.Tag = this;
            this.IsShape = true;
        }
    }

    public class ShapeLabel : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.ShapeLabel).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public ShapeLabel(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.ShapeLabel();
            this.Shape.Tag = this;
            this.IsShape = true;
        }
    }

	/// <summary>
	/// GuiType names the CurvePoint shape type, which differs from CurvePointInstance, whose
	/// GuiType is Label.
	/// </summary>
	public class Glyph : ControlInstance
	{
        public new static string GuiType = typeof(DataLayer.interaction.CurvePoint).ToString();
        public static new string GuiLibrary = "ThirdParty";

        public Glyph(int numOfFormulas, int numOfChildBundle, System.Data.DataRow row, Bundle bundle)
            : base(numOfFormulas, numOfChildBundle, row, bundle)
        {
            this.Shape = new DataLayer.interaction.CurvePoint();
            this.Shape.Tag = this;
            this.IsShape = true;
        }     
	}
}

namespace DataLayer.interaction
{
    /// <summary>
    /// A Panel with double buffering turned on, which reduces flicker when many children repaint.
    /// Grid only stores whatever wrapper is assigned to it.
    /// </summary>
    public class VisPanel : Panel
    {
        private VisTool.ControlInstance grid;
        public VisTool.ControlInstance Grid
        {
            get { return grid; }
            set { grid = value; }
        }

        //Constructor
        public VisPanel()
        {
            this.DoubleBuffered = true;
        }
    }

    /// <summary>
    /// A time value paired with its pixel position on a HorizontalTimeScale. Going through the
    /// properties re-evaluates dependent intervals, whereas writing the public fields directly
    /// skips that step.
    /// </summary>
    [Serializable()]
    public class Border
    {
        public DateTime borderVal;
        public int borderPx;
        public HorizontalTimeScale Frame;

        public DateTime BorderVal
        {
            get { return borderVal; }
            set
            {
                // Equal values return at once, so re-assigning the same date neither re-evaluates
                // intervals nor raises the borders-changing notification.
                if (value != borderVal)
                {
                    this.borderVal = value;
                    // Every interval on the frame's canvas that uses this exact Border object (a
                    // reference comparison) as its left or right edge is re-evaluated before the
                    // frame is notified. Frame and its Canvas must therefore be set before either
                    // setter is used.
                    foreach (Interval oInt in Frame.Canvas.Intervals)
                        if (oInt.LeftBorder == this || oInt.RightBorder == this) oInt.Evaluate();
                    this.Frame.FireBordersChanging();
                }
            }
        }

        public int BorderPx
        {
            get { return borderPx; }
            set
            {
                if (value != this.borderPx)
                {
                    this.borderPx = value;
                    foreach (Interval oInt in Frame.Canvas.Intervals)
                        if (oInt.LeftBorder == this || oInt.RightBorder == this) oInt.Evaluate();
                    this.Frame.FireBordersChanging();
                }
            }
        }

        /// <summary>
        /// The constructor fills the backing fields directly, so building a Border neither touches
        /// Frame.Canvas nor fires any notification.
        /// </summary>
        public Border(DateTime BorderVal, int BorderPx, HorizontalTimeScale Frame)
        {
            this.borderVal = BorderVal;
            this.borderPx = BorderPx;
            this.Frame = Frame;
        }
    }

	/// <summary>
	/// TreeNodes mirrors the TreeNodeView children in Controls through OnControlAdded and
	/// OnControlRemoved. ForceRefresh decides whether LayOutControls repositions anything. OnPaint
	/// lays the nodes out first and then draws the main branch line.
	/// </summary>
	public class TreePanel : System.Windows.Forms.Panel
	{ 
		[Category("Appearance"),Description("The distance between tree nodes")]
		public int DistanceBetweenNodes{get{return iDistanceBetweenNodes;}set{iDistanceBetweenNodes=value;}}
		[Category("Appearance"),Description("Inidicated whether you want to show tree branches")]
		public bool ShowLines{get{return bShowLines;}set{bShowLines=value;}}
		[Category("Appearance"),Description("The color of tree branches")]
		public Color LineColor{get{return clrLineColor;}set{clrLineColor=value;}}
		[Description("The dash style of tree branches"),Category("Appearance")]
		public DashStyle LineDashStyle{get{return lineDashStyle;}set{lineDashStyle=value;}}
		/// <summary>
		/// Kept in the order nodes were added, and LayOutControls stacks them in that same order.
		/// </summary>
		private System.Collections.Generic.List<TreeNodeView> TreeNodes=new System.Collections.Generic.List<TreeNodeView>();
		public int LeftChildMargin;
		private bool designModeControlChecked=false;
		private int iDistanceBetweenNodes; //distance between each tree node
		private bool bShowLines; //determines whether we show the lines
		private Color clrLineColor; //color of the lines
		private DashStyle lineDashStyle; //Line style
		/// <summary>
		/// Within this class, adding or removing a control sets this flag, and OnScroll clears it.
		/// Scrolling alone therefore does not trigger a new layout.
		/// </summary>
		public bool ForceRefresh=true;
		private bool randomNamed = false; 
		private int scrollValue;
		public bool Scrolling = false;
		public TreePanel()
		{
			this.BackColor = Color.White;
            
			LineColor = Color.Gray; 
			LineDashStyle = DashStyle.Dot; 
			ShowLines = true; 
			DistanceBetweenNodes = 5; 
			LeftChildMargin = 3; 

			this.AutoScroll = true;
			this.ForceRefresh = true;
		}
        /// <summary>
        /// A depth-first search: each top-level node is tested with IsID, then searched through its
        /// own FindNode, before moving to the next sibling. The first hit is returned, or null if
        /// nothing matches.
        /// </summary>
        public TreeNodeView FindNode(object ID)
        {
            TreeNodeView result = null;
            if (TreeNodes != null)
            {
                foreach (TreeNodeView node in TreeNodes)
                {
                    if (node.IsID(ID))
                        return node;
                    else
                    {
                        result = node.FindNode(ID);
                        if (result != null)
                            return result;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Removal goes through Controls, so OnControlRemoved is what actually takes the node out
        /// of TreeNodes. Nodes not in the list are ignored.
        /// </summary>
        public void RemoveNode(TreeNodeView child)
        {
            if(TreeNodes.Contains(child))
               this.Controls.Remove(child);

        }
		/// <summary>
		/// Any added control that is not a TreeNodeView is removed again straight away, so only
		/// tree nodes stay in Controls and in TreeNodes.
		/// </summary>
		protected override void OnControlAdded(System.Windows.Forms.ControlEventArgs e)
		{
			Control c = e.Control;
			//If this control isn't a visual tree then remove the control from the screen
			if(!(c is TreeNodeView))
			{
				this.Controls.Remove(c);
			}
			else
			{
				TreeNodeView node = (TreeNodeView)c;
				TreeNodes.Add(node);
			}
			this.ForceRefresh = true;
			
		}
		/// <summary>
		/// Adding through Controls lets OnControlAdded record the node. The Contains check stops a
		/// node already in the list from being added twice.
		/// </summary>
		public void AddNode(TreeNodeView node)
		{
            if (!TreeNodes.Contains(node))
               this.Controls.Add(node);
		}
		/// <summary>
		/// Clears ForceRefresh before the base scroll handling, so the repaints that scrolling
		/// causes do not re-run the layout.
		/// </summary>
		protected override void OnScroll(System.Windows.Forms.ScrollEventArgs se)
		{
			ForceRefresh = false;
			base.OnScroll (se);
		}

		protected override void OnControlRemoved(System.Windows.Forms.ControlEventArgs e)
		{
			this.ForceRefresh = true;
			if(e.Control is TreeNodeView) TreeNodes.Remove((TreeNodeView)e.Control);
		}
		private void checkControls()
		{
			if(this.Controls != null)
			{
				foreach(Control c in this.Controls)
				{
					if(!(c is TreeNodeView))
					{
						//Only happens at design time
						if(this.DesignMode) this.Controls.Remove(c);
					}
				}
			}
			//Once we execute this it won't be false anymore
			if(this.DesignMode) designModeControlChecked = true;		
		}
	
		//The function below lays out all the tree nodes in the Treepanel
		public void LayOutControls()
		{
			// Layout starts one pixel inside the padding and is shifted by the scroll offsets.
			// Each node takes the current top, and the next top is moved down by the node's height
			// plus DistanceBetweenNodes. With no padding or scroll, heights 20 and 30 and a
			// distance of 5, the tops are 1 and 26.
			if(ForceRefresh)
			{
				//This has multiple functionalities;
				//It is used to position the nodes
				//It controls the drawing of a tree nodes branches
				
				int iTop = -VerticalScroll.Value + 1 + this.Padding.Top;	//Topposition of the control
				int iLeft = -HorizontalScroll.Value + 1 + this.Padding.Left;	//Leftposition of the control
				int ControlCount = 0;	//Index of the current node
				System.Collections.Generic.List<int> controlWidths = new System.Collections.Generic.List<int>(); //List with control Widths
				if(this.Controls != null)
				{
					foreach(TreeNodeView tv in TreeNodes)
					{
						//Determins how the lines will be drawn
						if(TreeNodes.Count == 1) tv.SetLineDrawing(LineDrawing.DONTDRAW);
						else if(ControlCount == 0) tv.SetLineDrawing(LineDrawing.DRAWFIRST);
						else if(ControlCount == TreeNodes.Count-1) tv.SetLineDrawing(LineDrawing.DRAWLAST);
						else if (ControlCount > 0 &&ControlCount < TreeNodes.Count -1) tv.SetLineDrawing(LineDrawing.DRAWMIDDLE);
					
						// The line style is chosen by position: a single node draws no line, and
						// otherwise the first, last and in-between nodes get DRAWFIRST, DRAWLAST
						// and DRAWMIDDLE.
						tv.Top = iTop;
						tv.Left = iLeft;
					
						// A node with no NodeText falls back to its control Name, so there is
						// always something to show.
						if(tv.NodeText == null) tv.NodeText = tv.Name;

						controlWidths.Add(tv.Width);
						
						//If this TreeNode has children then we use the {LayoutMyChildren} method to position all child-nodes.
						if(tv.HasTreeNodeChildren)
							tv.LayoutMyChildren();
						//Sets the next Treenodes top position
						iTop += tv.Height + DistanceBetweenNodes;
						ControlCount++;
					}
				}
				controlWidths = null;
			}
		}
	
		/// <summary>
		/// LayOutControls runs before any drawing so the node positions read below are current. An
		/// empty tree returns once layout has run, with nothing drawn.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			SolidBrush clrLine = new SolidBrush(LineColor);					//Set the Line Color
			Pen pen = new Pen(clrLine); 
			pen.DashStyle = LineDashStyle;//Sets the Dash Style
			LayOutControls();
			if(this.TreeNodes.Count == 0) return;
			TreeNodeView FirstNode = TreeNodes[0];
			TreeNodeView LastNode = TreeNodes[TreeNodes.Count -1];
			// The branch is a vertical line at the first node's Left plus its LeftMargin. It ends
			// at the last node's Top plus its MidPoint.
			int iFirstPointX = FirstNode.Left + FirstNode.LeftMargin + 0;		//First Point(X) of the Line
			int iFirstPointY = FirstNode.MidPoint;
			int iSecondPointX = iFirstPointX;
			int iSecondPointY = LastNode.MidPoint + LastNode.Top;
			
			e.Graphics.DrawLine(pen,iFirstPointX,iFirstPointY,iSecondPointX,iSecondPointY);//Draws the Firstline	
		}
	
		
	
	}

}
