/*
 * Models one entity box on a data map: its position, size, field list and twelve connection
 * points, which are rebuilt from the current bounds whenever Left, Top, Width or Height is set.
 * FieldsVisible switches the height between the expanded and collapsed values, and that change
 * rebuilds the points as well. MouseDoubleClick tells a double click from the times of successive
 * clicks and opens a DataViewForm for the entity's Name.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WinStudio.VisDatamap
{
    public class BoxEntity
    {
        private int left;
        private int top;
        private int width;
        private int height;
        private List<string> fields;

        public bool fieldsVisible
        {
            get;
            set;
        }

        public DateTime last_clicked
        { 
            get;
            set;
        }

        /// <summary>
        /// Double-click window in seconds; MouseDoubleClick treats a click as the second of a pair
        /// when the previous click came less than this long before it.
        /// </summary>
        private double double_click_speed = 0.7f;

        public string Name
        {
            get;
            set;
        }

        public string PrimaryKey
        {
            get;
            set;
        }

        public List<BoxEntityPoint> ConnectionPoints
        {
            get;
            set;
        }

        public List<string> Fields
        {
            get;
            set;
        }

        /// <summary>
        /// Wraps the auto-property fieldsVisible. Setting fieldsVisible directly stores the flag
        /// without touching the height, so only this setter keeps Height in step with the flag.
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
                // Goes through Height, so the connection points are rebuilt here.
                Height = fieldsVisible ? height_expanded : height_collapsed;
            }
        }            

        public int height_expanded
        {
            get;
            set;
        }

        public int height_collapsed
        {
            get;
            set;
        }

        /// <summary>
        /// Each of the four bound setters stores its value and rebuilds every connection point, so
        /// setting several bounds in a row rebuilds the list once per assignment.
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
                MakeConnectionPoints();
            }
        }        

        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
                MakeConnectionPoints();
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                MakeConnectionPoints();
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
                MakeConnectionPoints();
            }
        }

        /// <summary>
        /// The Fields argument is stored as the given list reference. Left, top and width go
        /// straight into the backing fields, so no rebuild runs for each of them.
        /// </summary>
        public BoxEntity(string name, string primaryKey, int left, int top, int width, int height_expanded, int height_collapsed, List<string> Fields)
        {
            ConnectionPoints = new List<BoxEntityPoint>();
            Name = name;
            PrimaryKey = primaryKey;
            this.left = left;
            this.top = top;
            this.width = width;
            this.Fields = Fields;
            // Built before the heights are set, while height is still zero, so the points sit on
            // the top edge until FieldsVisible below sets the height.
            MakeConnectionPoints();
            this.height_expanded = height_expanded;
            this.height_collapsed = height_collapsed;
            // Assigns the collapsed height through Height, which rebuilds the connection points.
            FieldsVisible = false;
        }
        
        /// <summary>
        /// A click is the second of a double click when last_clicked lies within double_click_speed
        /// seconds before it. For example, clicks at 10.0 s and 10.5 s give 10.0 &gt; 9.8, so the
        /// form opens.
        /// </summary>
        public void MouseDoubleClick(DateTime time_of_the_click)
        {
            if (last_clicked > time_of_the_click.AddSeconds(-double_click_speed))
            {
                // Moving last_clicked five seconds back makes the next click start a new pair, so
                // a third quick click does not open another form.
                last_clicked = time_of_the_click.AddSeconds(-5);
                DataViewForm dataViewForm = new DataViewForm();
                dataViewForm.Show();
                dataViewForm.FillData(Name);
                dataViewForm.Activate();
            }
            else last_clicked = time_of_the_click;
        }

        /// <summary>
        /// Integer division rounds the centre down: a box at left 10 with width 101 gives x = 10 +
        /// 50 = 60.
        /// </summary>
        public Point GetCenter()
        {
            int x = left + width / 2;
            int y = top + height / 2;
            return new Point(x, y);
        }

        /// <summary>
        /// Builds three points per side, at a half, a quarter and three quarters along it, in the
        /// order left, top, right, bottom. With left 10, top 20, width 100 and height 50, the left
        /// points are (10,45), (10,32) and (10,57), because integer division gives 50/4 = 12 and
        /// 150/4 = 37.
        /// </summary>
        public void MakeConnectionPoints()
        {
            BoxEntityPoint left1 = new BoxEntityPoint(new Point(left, top + height / 2), PointPosition.Left);
            BoxEntityPoint left2 = new BoxEntityPoint(new Point(left, top + height / 4), PointPosition.Left);
            BoxEntityPoint left3 = new BoxEntityPoint(new Point(left, top + 3 * height / 4), PointPosition.Left);
            BoxEntityPoint top1 = new BoxEntityPoint(new Point(left + width / 2, top), PointPosition.Top);
            BoxEntityPoint top2 = new BoxEntityPoint(new Point(left + width / 4, top), PointPosition.Top);
            BoxEntityPoint top3 = new BoxEntityPoint(new Point(left + 3 * width / 4, top), PointPosition.Top);
            BoxEntityPoint right1 = new BoxEntityPoint(new Point(left + width, top + height / 2), PointPosition.Right);
            BoxEntityPoint right2 = new BoxEntityPoint(new Point(left + width, top + height / 4), PointPosition.Right);
            BoxEntityPoint right3 = new BoxEntityPoint(new Point(left + width, top + 3 * height / 4), PointPosition.Right);
            BoxEntityPoint bottom1 = new BoxEntityPoint(new Point(left + width / 2, top + height), PointPosition.Bottom);
            BoxEntityPoint bottom2 = new BoxEntityPoint(new Point(left + width / 4, top + height), PointPosition.Bottom);
            BoxEntityPoint bottom3 = new BoxEntityPoint(new Point(left + 3 * width / 4, top + height), PointPosition.Bottom);
            // A new list replaces the old one on each call, so a list read from ConnectionPoints
            // earlier keeps the previous coordinates.
            ConnectionPoints = new List<BoxEntityPoint>();
            ConnectionPoints.Add(left1);
            ConnectionPoints.Add(left2);
            ConnectionPoints.Add(left3);
            ConnectionPoints.Add(top1);
            ConnectionPoints.Add(top2);
            ConnectionPoints.Add(top3);
            ConnectionPoints.Add(right1);
            ConnectionPoints.Add(right2);
            ConnectionPoints.Add(right3);
            ConnectionPoints.Add(bottom1);
            ConnectionPoints.Add(bottom2);
            ConnectionPoints.Add(bottom3);
        }
    }
}
