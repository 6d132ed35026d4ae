using System;
using System.Collections.Generic;
using System.Windows;

namespace uVisStudio.VisDatamap
{
    /// <summary>
    /// A table box on the data map: position, size, field list and the twelve link points that
    /// relation lines attach to.
    /// </summary>
    public class BoxEntity
    {
        public string Name { get; set; }

        /// <summary>
        /// This field is set nowhere in this class.
        /// </summary>
        public bool disabled;

        public string PrimaryKey { get; set; }

       
        /// <summary>
        /// Replaced with a new list on every move or resize, so callers holding the old list keep
        /// the stale points.
        /// </summary>
        public List<BoxEntityPoint> ConnectionPoints { get; set; }
        private int left,top,width,height;

        public List<string> Fields { get; set; }

        public bool fieldsVisible { get; set; }
        public int height_expanded { get; set; }
        public int height_collapsed { get; set; }
       
        /// <summary>
        /// Checks if BoxEntity is collapsed or expanded to
        /// set appropediate size
        /// </summary>
        public bool FieldsVisible
        {
            get
            {
                return fieldsVisible;
            }
            set
            {
                fieldsVisible = value;
                // Folding only changes height and not the Height property, so the link points are
                // rebuilt here.
                height = (fieldsVisible) ? height_expanded : height_collapsed;
                MakeConnectionPoints();
            }
        }

        /// <summary>
        /// Gets or sets left position of BoxEntity
        /// Sets Left position and makes connection points
        /// so that line would change position accordingly when
        /// Box Entity moves.
        /// </summary>
      
        public int Left
        {
            get { return this.left; }
            set
            {
                this.left = value;
                MakeConnectionPoints();
            }
        }
      
        /// <summary>
        /// Gets or sets Top position of BoxEntity
        /// Sets Top position and makes connection points
        /// so that line would change position accordingly when
        /// Box Entity moves.
        /// </summary>
        public int Top
        {
            get { return this.top; }
            set
            {
                this.top = value;
                MakeConnectionPoints();
            }
        }
      
        /// <summary>
        /// Gets or sets Width size of BoxEntity
        /// Sets Width and makes connection points
        /// so that line would change position accordingly when
        /// Box Entity changes size.
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set
            {
                this.width = value;
                MakeConnectionPoints();
            }
        }
       
        /// <summary>
        /// Gets or sets Height size of BoxEntity
        /// Sets Height and makes connection points
        /// so that line would change position accordingly when
        /// Box Entity changes size.
        /// </summary>
        public int Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                MakeConnectionPoints();
            }
        }
        
        /// <summary>
        /// Seconds allowed between two clicks for them to count as a double click.
        /// </summary>
        private double double_click_speed = 0.7f;
        public DateTime last_clicked { get; set; }

        public BoxEntity(string name, string primaryKey,int left,int top,int width,int height_expanded,int height_collapsed, List<string> Fields)
        {
            ConnectionPoints = new List<BoxEntityPoint>();

            Name = name;
            PrimaryKey = primaryKey;

            this.left = left;
            this.top = top;
            this.width = width;
         
            
         
             
            this.Fields = Fields;

         
            // Points are built before height is set, so at this moment height is 0 and every side
            // point sits on the top edge.
            MakeConnectionPoints();

            this.height_expanded = height_expanded;
            this.height_collapsed = height_collapsed;
            // Going through the property sets height to the collapsed value and rebuilds the points.
            this.FieldsVisible = false;

        }


        public void MouseDoubleClick(DateTime time_of_the_click)
        {
            // A second click within 0.7 seconds of the last one opens the data view.
            if (last_clicked > time_of_the_click.AddSeconds(- double_click_speed))
            {
                // Pushes the last click 5 seconds back so a third quick click starts a new pair
                // instead of opening another view.
                last_clicked = time_of_the_click.AddSeconds(-5);
                DataViewForm frm = new DataViewForm();
                frm.Show();
                // The form is shown before it is filled with this box's table.
                frm.FillData(Name);
                frm.Activate();
            }
            else
                last_clicked = time_of_the_click;
          
        }

        /// <summary>
        /// Integer division rounds down: a box at left 10 and width 25 has its centre x at 22.
        /// </summary>
        public Point GetCenter()
        {
            int centerX = left + this.width / 2;
            int centerY = top + this.height / 2;

            return new Point(centerX, centerY);
        }

        /// <summary>
        /// Three points per side, at a quarter, half and three quarters of the side; for height 100
        /// and top 0 the left points sit at y 50, 25 and 75. List order is left, top, right,
        /// bottom.
        /// </summary>
        public void MakeConnectionPoints()
        {

            // Clear list loading by new information
            this.ConnectionPoints = new List<BoxEntityPoint>
            {
                new BoxEntityPoint(new Point(this.left, this.top + this.height / 2), PointPosition.Left),
                new BoxEntityPoint(new Point(this.left, this.top + this.height / 4), PointPosition.Left),
                new BoxEntityPoint(new Point(this.left, this.top + 3 * this.height / 4), PointPosition.Left),
                new BoxEntityPoint(new Point(this.left + this.width / 2, this.top), PointPosition.Top),
                new BoxEntityPoint(new Point(this.left + this.width / 4, this.top), PointPosition.Top),
                new BoxEntityPoint(new Point(this.left + 3 * this.width / 4, this.top), PointPosition.Top),
                new BoxEntityPoint(new Point(this.left + this.width, this.top + this.height / 2), PointPosition.Right),
                new BoxEntityPoint(new Point(this.left + this.width, this.top + this.height / 4), PointPosition.Right),
                new BoxEntityPoint(new Point(this.left + this.width, this.top + 3 * this.height / 4), PointPosition.Right),
                new BoxEntityPoint(new Point(this.left + this.width / 2, this.top + this.height), PointPosition.Bottom),
                new BoxEntityPoint(new Point(this.left + this.width / 4, this.top + this.height), PointPosition.Bottom),
                new BoxEntityPoint(new Point(this.left + 3 * this.width / 4, this.top + this.height), PointPosition.Bottom)
            };

        }


    }
}
