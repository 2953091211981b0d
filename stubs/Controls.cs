// Stand-in for the pendant program's controls: the shortcut bar items, the grid, list box, labels,
// rectangles, progress bar, selector, chart, purge view, HTML viewer, message box window, the popups
// (number pad, alpha pad, message, select list, file browser) and the property items of the
// system-info trees. A plain stand-in: each control holds its data and draws it with GDI+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public enum BorderFrame
    {
        None
    }

    public enum RectangleStyle
    {
        Solid,
        Border,
        SoftGroup,
        Simple
    }

    #region TpuShortcutBar

    /// <summary>Container of the shortcut items of a window's bar.</summary>
    public class TpuShortcutBar
    {
        /// <summary>An item of the bar, or of the sub-menu of an item.</summary>
        public class TpuShortcut
        {
            internal readonly List<TpuShortcut> Items = new List<TpuShortcut>();
            internal TpuShortcutMenu Root;
            private bool _selected;
            private bool _enabled = true;

            public string ID { get; internal set; }

            public string Text { get; internal set; }

            public bool Selected
            {
                get { return _selected; }
                set { _selected = value; Root?.Invalidate(); }
            }

            public bool Enabled
            {
                get { return _enabled; }
                set { _enabled = value; Root?.Invalidate(); }
            }

            public TpuShortcut GetItem(string id)
            {
                foreach (TpuShortcut item in Items)
                {
                    if (item.ID == id)
                        return item;
                    TpuShortcut sub = item.GetItem(id);
                    if (sub != null)
                        return sub;
                }
                return null;
            }
        }

        /// <summary>The bar of a window: its items come from the screen configuration.</summary>
        public class TpuShortcutMenu : TpuShortcut
        {
            internal Action Changed;

            public event EventHandler<TpuShortcutMenu, TpuShortcut> OnCommnadDown;
            public event EventHandler<TpuShortcutMenu, TpuShortcut> OnCommnadUp;

            /// <summary>Redraws the bar.</summary>
            public void Invalidate()
            {
                Changed?.Invoke();
            }

            internal void RaiseDown(TpuShortcut item)
            {
                OnCommnadDown?.Invoke(this, item);
            }

            internal void RaiseUp(TpuShortcut item)
            {
                OnCommnadUp?.Invoke(this, item);
            }

            internal TpuShortcut Add(TpuShortcut parent, string id, string text)
            {
                TpuShortcut item = new TpuShortcut { ID = id, Text = text, Root = this };
                parent.Items.Add(item);
                return item;
            }

            /// <summary>The menu of a screen's configuration: nested Item elements with ID and Text.</summary>
            internal static TpuShortcutMenu FromXml(XmlNode config)
            {
                TpuShortcutMenu menu = new TpuShortcutMenu { ID = string.Empty, Text = string.Empty };
                if (config != null)
                    AddItems(menu, menu, config);
                return menu;
            }

            private static void AddItems(TpuShortcutMenu menu, TpuShortcut parent, XmlNode node)
            {
                foreach (XmlNode n in node.SelectNodes("Item"))
                    AddItems(menu, menu.Add(parent, n.Attributes["ID"].Value, n.Attributes["Text"].Value), n);
            }
        }
    }

    #endregion

    #region Grid

    public class TpuScrollableControlBase : TpuControlBase
    {
        public enum enumScrollBars
        {
            None,
            Neither = None
        }

        public enumScrollBars ScrollBars { get; set; }
    }

    /// <summary>A grid of text cells with header rows and columns and a cursor.</summary>
    public class TpuGrid : TpuScrollableControlBase
    {
        public delegate void TpuGrid_OnCursorChanged(System.Drawing.Point cursor);
        public delegate void TpuGrid_OnEnter();

        private int _column;
        private int _row;
        private int _top;
        private bool _cleared;

        public TpuGrid()
        {
            Items = new TpuGridItems(this);
            Background = Color.White;
        }

        public class TpuGridColumnInfo
        {
            public enum TextAlignment
            {
                Left,
                eLeft = Left,
                Right,
                eRight = Right,
                Center
            }

            internal TextAlignment _alignment;

            public int Width { get; set; } = 60;

            public TextAlignment Alignment
            {
                set { _alignment = value; }
            }
        }

        public class TpuGridItem
        {
            internal int _imageIndex = -1;

            public string Text { get; set; } = string.Empty;
            public object Tag { get; set; }
            public Color Color { get; set; } = Color.Black;

            public int ImageIndex
            {
                set { _imageIndex = value; }
            }
        }

        /// <summary>The cells of a grid, by column and row; clearing and adding rows redraw the grid.</summary>
        public class TpuGridItems
        {
            private readonly TpuGrid _grid;
            private readonly List<TpuGridItem[]> _rows = new List<TpuGridItem[]>();
            private readonly List<TpuGridColumnInfo> _columnInfos = new List<TpuGridColumnInfo>();
            private int _columns;

            internal TpuGridItems(TpuGrid grid)
            {
                _grid = grid;
            }

            /// <summary>The cell, or null outside the grid.</summary>
            public TpuGridItem this[int column, int row]
            {
                get
                {
                    lock (_rows)
                        return column >= 0 && column < _columns && row >= 0 && row < _rows.Count ? _rows[row][column] : null;
                }
            }

            public int Rows
            {
                get { lock (_rows) return _rows.Count; }
            }

            public int Columns
            {
                get { return _columns; }
            }

            public void Clear()
            {
                lock (_rows)
                    _rows.Clear();
                _grid._cleared = true;
                _grid.TpuInvalidate();
            }

            public void SetSize(int columns, int rows)
            {
                lock (_rows)
                {
                    _columns = columns;
                    for (int r = 0; r < _rows.Count; r++)
                    {
                        TpuGridItem[] cells = _rows[r];
                        Array.Resize(ref cells, columns);
                        _rows[r] = Fill(cells);
                    }
                    while (_rows.Count < rows)
                        _rows.Add(Fill(new TpuGridItem[columns]));
                    TruncRows(rows);
                }
            }

            public TpuGridColumnInfo GetColumnInfo(int column)
            {
                lock (_columnInfos)
                {
                    while (_columnInfos.Count <= column)
                        _columnInfos.Add(new TpuGridColumnInfo());
                    return _columnInfos[column];
                }
            }

            /// <summary>Adds an empty row; returns the new row count.</summary>
            public int AddRow()
            {
                int rows;
                lock (_rows)
                {
                    _rows.Add(Fill(new TpuGridItem[_columns]));
                    rows = _rows.Count;
                }
                _grid.TpuInvalidate();
                return rows;
            }

            public void TruncRows(int rowsToKeep)
            {
                lock (_rows)
                    if (_rows.Count > rowsToKeep)
                        _rows.RemoveRange(rowsToKeep, _rows.Count - rowsToKeep);
            }

            private static TpuGridItem[] Fill(TpuGridItem[] cells)
            {
                for (int i = 0; i < cells.Length; i++)
                    if (cells[i] == null)
                        cells[i] = new TpuGridItem();
                return cells;
            }
        }

        public TpuGridItems Items { get; private set; }

        public int Column
        {
            get { return _column; }
            set { SetCursor(value, _row); }
        }

        public int Row
        {
            get { return _row; }
            set { SetCursor(_column, value); }
        }

        public int ColumnsHeader { get; set; }

        public int RowsHeader { get; set; }

        public int RowHeight
        {
            get { return 20; }
        }

        public Color Background { get; set; }

        internal bool _wholeLine;

        public bool WholeLineSelection
        {
            set { _wholeLine = value; }
        }

        internal ImageList _imageList;

        public ImageList ImageList
        {
            set { _imageList = value; }
        }

        public new event TpuGrid_OnCursorChanged OnCursorChanged;

        public new event TpuGrid_OnEnter OnEnter;

        public void InvalidateCell(int column, int row)
        {
            TpuInvalidate();
        }

        internal override bool TpuFocusable
        {
            get { return true; }
        }

        internal override bool TpuKey(Keys key)
        {
            int column = _column, row = _row;
            switch (key)
            {
                case Keys.Up: row--; break;
                case Keys.Down: row++; break;
                case Keys.Left: column--; break;
                case Keys.Right: column++; break;
                case Keys.Enter:
                    OnEnter?.Invoke();
                    return true;
                default:
                    return false;
            }
            MoveTo(column, row);
            return true;
        }

        /// <summary>Moves the cursor within the data cells.</summary>
        private void MoveTo(int column, int row)
        {
            column = Math.Max(ColumnsHeader, Math.Min(column, Items.Columns - 1));
            row = Math.Max(RowsHeader, Math.Min(row, Items.Rows - 1));
            if (column >= 0 && row >= 0)
                SetCursor(column, row);
        }

        /// <summary>
        /// Puts the cursor on the cell and tells OnCursorChanged when it moved, whoever moves it,
        /// or when it is the first set since the items were cleared.
        /// </summary>
        private void SetCursor(int column, int row)
        {
            bool moved = _cleared || column != _column || row != _row;
            _cleared = false;
            _column = column;
            _row = row;
            TpuInvalidate();
            if (moved)
                OnCursorChanged?.Invoke(new System.Drawing.Point(_column, _row));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Below the header rows the grid is scrolled by _top rows.
            int row = e.Y / RowHeight < RowsHeader ? e.Y / RowHeight : e.Y / RowHeight + _top;
            int x = 0, column = -1;
            for (int c = 0; c < Items.Columns && column < 0; c++)
            {
                x += Items.GetColumnInfo(c).Width;
                if (e.X < x)
                    column = c;
            }
            if (column < 0 || row < RowsHeader || row >= Items.Rows)
                return;
            if (column == _column && row == _row)
                OnEnter?.Invoke();
            else
                MoveTo(column, row);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.Clear(Background);
                int visible = Math.Max(1, Height / RowHeight - RowsHeader);
                if (_row >= RowsHeader)
                {
                    if (_row - RowsHeader < _top)
                        _top = _row - RowsHeader;
                    if (_row - RowsHeader >= _top + visible)
                        _top = _row - RowsHeader - visible + 1;
                }
                int y = 0;
                for (int r = 0; r < Items.Rows && y < Height; r++)
                {
                    if (r >= RowsHeader && r - RowsHeader < _top)
                        continue;
                    int x = 0;
                    for (int c = 0; c < Items.Columns; c++)
                    {
                        TpuGridItem item = Items[c, r];
                        TpuGridColumnInfo info = Items.GetColumnInfo(c);
                        Rectangle cell = new Rectangle(x, y, info.Width, RowHeight);
                        bool header = r < RowsHeader || c < ColumnsHeader;
                        bool cursor = r == _row && (c == _column || _wholeLine) && !header;
                        if (header)
                            g.FillRectangle(Brushes.Gainsboro, cell);
                        else if (cursor)
                            g.FillRectangle(TpuFocused && Enabled ? Brushes.LightSkyBlue : Brushes.LightGray, cell);
                        Rectangle text = cell;
                        if (item != null && item._imageIndex >= 0 && _imageList != null && item._imageIndex < _imageList.Images.Count)
                        {
                            g.DrawImage(_imageList.Images[item._imageIndex], x + 2, y + 2, 16, 16);
                            text = new Rectangle(x + 20, y, info.Width - 20, RowHeight);
                        }
                        using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                        using (Font font = header ? new Font(Font, FontStyle.Bold) : null)
                        using (SolidBrush brush = new SolidBrush(Enabled && item != null ? item.Color : Color.Gray))
                        {
                            sf.Alignment = info._alignment == TpuGridColumnInfo.TextAlignment.Right ? StringAlignment.Far :
                                info._alignment == TpuGridColumnInfo.TextAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
                            g.DrawString(item != null ? item.Text : string.Empty, font ?? Font, brush, text, sf);
                        }
                        g.DrawRectangle(Pens.Silver, cell);
                        x += info.Width;
                    }
                    y += RowHeight;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
    }

    #endregion

    #region List box, label, rectangle, progress bar

    /// <summary>A one-line list: it shows the item at Cursor; Up and Down move through the items.</summary>
    public class TpuListBox : TpuControlBase
    {
        public delegate void TpuListBox_OnCursorChanged(int cursor);

        private int _cursor;

        public class TpuListBoxItem
        {
            internal readonly string _text;

            public TpuListBoxItem(string text, object tag)
            {
                _text = text;
                Tag = tag;
            }

            public object Tag { get; private set; }
        }

        public List<TpuListBoxItem> Items { get; } = new List<TpuListBoxItem>();

        public new int Cursor
        {
            get { return _cursor; }
            set
            {
                bool changed = _cursor != value;
                _cursor = value;
                TpuInvalidate();
                if (changed)
                    OnCursorChanged?.Invoke(value);
            }
        }

        public TpuListBoxItem SelectedItem
        {
            get { return _cursor >= 0 && _cursor < Items.Count ? Items[_cursor] : null; }
        }

        internal string _selectedText = string.Empty;

        public string SelectedText
        {
            set { _selectedText = value ?? string.Empty; }
        }

        public new event TpuListBox_OnCursorChanged OnCursorChanged;

        public new event EventHandler<TpuListBox, int> OnEnter;

        internal override bool TpuFocusable
        {
            get { return true; }
        }

        internal override bool TpuKey(Keys key)
        {
            switch (key)
            {
                case Keys.Up:
                    if (_cursor > 0)
                        Cursor = _cursor - 1;
                    return true;
                case Keys.Down:
                    if (_cursor < Items.Count - 1)
                        Cursor = _cursor + 1;
                    return true;
                case Keys.Enter:
                    OnEnter?.Invoke(this, _cursor);
                    return true;
            }
            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            OnEnter?.Invoke(this, _cursor);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(TpuFocused && Enabled ? Color.LightSkyBlue : BackColor);
            TpuListBoxItem item = SelectedItem;
            string text = item != null ? item._text : _selectedText;
            using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : Color.Gray))
            using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center })
                g.DrawString(text + (Items.Count > 1 ? "  (" + (_cursor + 1) + "/" + Items.Count + ")" : string.Empty), Font, brush, ClientRectangle, sf);
            g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
    }

    public class TpuLabel : TpuControlBase
    {
        internal StringAlignment _alignment = StringAlignment.Near;
        internal StringAlignment _lineAlignment = StringAlignment.Center;

        public StringAlignment Alignment
        {
            set { _alignment = value; Invalidate(); }
        }

        public StringAlignment LineAlignment
        {
            set { _lineAlignment = value; Invalidate(); }
        }

        /// <summary>No frame is drawn (the screens set None).</summary>
        public BorderFrame BorderFrame { get; set; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : Color.Gray))
            using (StringFormat sf = new StringFormat { Alignment = _alignment, LineAlignment = _lineAlignment })
                e.Graphics.DrawString(Text, Font, brush, ClientRectangle, sf);
        }
    }

    public class TpuRectangle : TpuControlBase
    {
        internal Color _color = Color.Black;
        internal RectangleStyle _style;

        public Color Color
        {
            set { _color = value; Invalidate(); }
        }

        public RectangleStyle Style
        {
            set { _style = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_style == RectangleStyle.Solid)
                using (SolidBrush brush = new SolidBrush(_color))
                    e.Graphics.FillRectangle(brush, ClientRectangle);
            else
                using (Pen pen = new Pen(_style == RectangleStyle.SoftGroup ? Color.Silver : _color))
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }

    /// <summary>A bar that fills as Value goes from 0 to Max.</summary>
    public class TpuProgressBar : TpuControlBase
    {
        private int _value;
        internal int _max = 100;
        internal bool _showValue;

        public int Value
        {
            get { return _value; }
            set { _value = value; TpuInvalidate(); }
        }

        public int Max
        {
            set { _max = value; TpuInvalidate(); }
        }

        public bool ShowValue
        {
            set { _showValue = value; TpuInvalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            int w = _max > 0 ? (int)((Width - 2) * Math.Max(0, Math.Min(_value, _max)) / (double)_max) : 0;
            g.FillRectangle(Brushes.SeaGreen, 1, 1, w, Height - 2);
            g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            if (_showValue)
                using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    g.DrawString(_value + " / " + _max, Font, Brushes.Black, ClientRectangle, sf);
        }
    }

    #endregion

    #region Selector

    public abstract class ValidationEntry
    {
        internal abstract bool IsValid(string value);
    }

    public class ValidationRegularExpression : ValidationEntry
    {
        private readonly Regex _regex;

        public ValidationRegularExpression(string pattern)
        {
            _regex = new Regex(pattern);
        }

        internal override bool IsValid(string value)
        {
            return _regex.IsMatch(value);
        }
    }

    /// <summary>
    /// A fixed-format value (for example 000.000.000.000) whose characters are typed over: Left and
    /// Right move the cursor over the editable places, a character of Characters overwrites the one
    /// at the cursor, Up and Down step it; Enter takes the edited value if every validation entry
    /// matches it (else it is refused), Escape drops the edit.
    /// </summary>
    public class TpuSelector : TpuControlBase
    {
        private string _value = string.Empty;
        private string _edit;
        private int _pos;
        internal char[] _characters;

        public List<ValidationEntry> ValidationEntries { get; } = new List<ValidationEntry>();

        public string Value
        {
            set
            {
                _value = value ?? string.Empty;
                _edit = null;
                TpuInvalidate();
            }
        }

        public char[] Characters
        {
            set { _characters = value; }
        }

        public event EventHandler<TpuSelector, string> ValueChanged;

        internal override bool TpuFocusable
        {
            get { return true; }
        }

        private string Shown
        {
            get { return _edit ?? _value; }
        }

        private bool Editable(int i)
        {
            return i >= 0 && i < Shown.Length && Array.IndexOf(_characters, Shown[i]) >= 0;
        }

        private void MoveCursor(int step)
        {
            for (int i = _pos + step; i >= 0 && i < Shown.Length; i += step)
                if (Editable(i))
                {
                    _pos = i;
                    return;
                }
        }

        internal override bool TpuKey(Keys key)
        {
            if (!Editable(_pos))
                MoveCursor(1);
            char typed = key >= Keys.D0 && key <= Keys.D9 ? (char)('0' + (key - Keys.D0)) :
                key >= Keys.NumPad0 && key <= Keys.NumPad9 ? (char)('0' + (key - Keys.NumPad0)) : '\0';
            switch (key)
            {
                case Keys.Left: MoveCursor(-1); break;
                case Keys.Right: MoveCursor(1); break;
                case Keys.Up:
                case Keys.Down:
                    if (Editable(_pos))
                        Put(_characters[(Array.IndexOf(_characters, Shown[_pos]) + (key == Keys.Up ? 1 : _characters.Length - 1)) % _characters.Length]);
                    break;
                case Keys.Escape:
                    _edit = null;
                    break;
                case Keys.Enter:
                    Commit();
                    break;
                default:
                    if (typed == '\0' || Array.IndexOf(_characters, typed) < 0 || !Editable(_pos))
                        return false;
                    Put(typed);
                    MoveCursor(1);
                    break;
            }
            Invalidate();
            return true;
        }

        private void Put(char c)
        {
            char[] chars = Shown.ToCharArray();
            chars[_pos] = c;
            _edit = new string(chars);
        }

        /// <summary>Takes the edited value when it passes every validation entry.</summary>
        private void Commit()
        {
            string edit = _edit;
            _edit = null;
            if (edit == null || edit == _value)
                return;
            if (!ValidationEntries.All(v => v.IsValid(edit)))
            {
                System.Media.SystemSounds.Beep.Play();
                return;
            }
            _value = edit;
            ValueChanged?.Invoke(this, edit);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Enabled ? BackColor : Color.Gainsboro);
            float x = 2;
            for (int i = 0; i < Shown.Length; i++)
            {
                string s = Shown[i].ToString();
                SizeF size = g.MeasureString(s, Font, PointF.Empty, StringFormat.GenericTypographic);
                if (TpuFocused && Enabled && i == _pos)
                    g.FillRectangle(Brushes.LightSkyBlue, x, 1, size.Width, Height - 2);
                g.DrawString(s, Font, _edit != null ? Brushes.Blue : Enabled ? Brushes.Black : Brushes.Gray, x, (Height - size.Height) / 2, StringFormat.GenericTypographic);
                x += size.Width;
            }
            g.DrawRectangle(TpuFocused ? Pens.SteelBlue : Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
    }

    #endregion

    #region HTML viewer and message box

    /// <summary>
    /// Shows simple HTML: the tags are dropped, &lt;br&gt; breaks the line. Up and Down scroll a
    /// text longer than the viewer by a line.
    /// </summary>
    public class TpuHtmlViewer : TpuControlBase
    {
        private string _html = string.Empty;
        private int _scroll;
        private int _maxScroll;

        public string Html
        {
            get { return _html; }
            set { _html = value ?? string.Empty; TpuInvalidate(); }
        }

        /// <summary>The text shown.</summary>
        internal string PlainText
        {
            get
            {
                string s = Regex.Replace(_html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
                return Regex.Replace(s, "<[^>]*>", string.Empty);
            }
        }

        internal override bool TpuFocusable
        {
            get { return true; }
        }

        internal override bool TpuKey(Keys key)
        {
            if (key != Keys.Up && key != Keys.Down)
                return false;
            _scroll = Math.Max(0, Math.Min(_scroll + (key == Keys.Down ? 1 : -1), _maxScroll));
            Invalidate();
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            string text = PlainText;
            float line = Font.GetHeight(g);
            // The lines past the viewer's height can be scrolled into view.
            _maxScroll = Math.Max(0, (int)Math.Ceiling((g.MeasureString(text, Font, Width - 4).Height - (Height - 4)) / line));
            _scroll = Math.Min(_scroll, _maxScroll);
            g.SetClip(new RectangleF(2, 2, Width - 4, Height - 4));
            g.DrawString(text, Font, Brushes.Black, new RectangleF(2, 2 - _scroll * line, Width - 4, Height - 4 + _scroll * line));
        }
    }

    /// <summary>A window with an icon, a title, an HTML text and one shortcut per button.</summary>
    public class TpuWndMessageBox : TpuWindowBase
    {
        protected TpuHtmlViewer tpuHtmlViewer;
        private bool _dismissable = true;

        public TpuWndMessageBox(string title, string text, Buttons buttons, Image icon, object x)
        {
            PictureBox picture = new PictureBox { Image = icon, Location = new System.Drawing.Point(4, 4), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
            Label label = new Label { Text = title, Location = new System.Drawing.Point(40, 4), Size = new Size(276, 32), Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
            tpuHtmlViewer = new TpuHtmlViewer { Html = text, Location = new System.Drawing.Point(4, 40), Size = new Size(312, 148), BackColor = Color.White };
            Controls.AddRange(new Control[] { picture, label, tpuHtmlViewer });
            _title = title;
            _menu = new TpuShortcutBar.TpuShortcutMenu { ID = string.Empty, Text = string.Empty };
            foreach (string name in TpuPopupMessage.NamesOf(buttons))
                _menu.Add(_menu, name, name);
        }

        public void SetDismissable(bool dismissable)
        {
            _dismissable = dismissable;
        }

        public override bool TpuCanCloseWindow()
        {
            return _dismissable;
        }

        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
            base.OnTpuCommand(sender);
            TpuFinishWindow();
        }
    }

    #endregion

    #region Popups

    /// <summary>
    /// Base of the popups: a small modal dialog over the screen. Enter is OK, Escape is Cancel.
    /// </summary>
    public class TpuPopupBase : TpuControlBase
    {
        /// <summary>
        /// Test hook: when set, it is asked instead of showing the dialog and returns what the user
        /// types or picks (a number, a text, a button name such as "Yes", an item or file name);
        /// null presses Cancel.
        /// </summary>
        public static Func<TpuPopupBase, string> Answer;

        public DialogResult DialogResult { get; private set; }

        /// <summary>The control the user types into or picks from.</summary>
        internal virtual Control CreateInput()
        {
            TextBox box = new TextBox { Text = Initial };
            box.SelectAll();
            return box;
        }

        internal virtual string Initial
        {
            get { return string.Empty; }
        }

        /// <summary>Takes the answer; false when it is not valid.</summary>
        internal virtual bool Accept(string answer)
        {
            return true;
        }

        /// <summary>The answer from a button of the dialog, or null for none.</summary>
        internal virtual IEnumerable<string> DialogButtons
        {
            get { return new[] { "OK", "Cancel" }; }
        }

        internal virtual string DefaultButton
        {
            get { return "OK"; }
        }

        /// <summary>Shows the popup (or asks Answer) and sets DialogResult.</summary>
        internal void Run(IWin32Window owner)
        {
            DialogResult = DialogResult.Cancel;
            if (Answer != null)
            {
                string a = Answer(this);
                if (a != null && Accept(a))
                    DialogResult = DialogResult.OK;
                return;
            }
            using (Form form = new Form())
            {
                // No border style: without a window manager (Xvfb) a framed dialog loses the
                // frame's height from its client area.
                form.FormBorderStyle = FormBorderStyle.None;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Paint += (s, e) => e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, form.ClientSize.Width - 1, form.ClientSize.Height - 1);
                form.ClientSize = new Size(240, 150);
                form.KeyPreview = true;
                form.Text = GetType().Name.Replace("TpuPopup", string.Empty);
                Label label = new Label { Text = Text, Location = new System.Drawing.Point(4, 4), Size = new Size(232, 36) };
                Control input = CreateInput();
                FlowLayoutPanel buttons = new FlowLayoutPanel { Location = new System.Drawing.Point(0, 116), Size = new Size(240, 34), FlowDirection = FlowDirection.RightToLeft };
                form.Controls.Add(label);
                if (input != null)
                {
                    input.SetBounds(4, 42, 232, input is ListBox ? 72 : 24);
                    form.Controls.Add(input);
                }
                else
                    label.Size = new Size(232, 108);
                form.Controls.Add(buttons);
                Func<string, bool> close = answer =>
                {
                    if (answer == null)
                        form.DialogResult = DialogResult.Cancel;
                    else if (Accept(answer))
                        form.DialogResult = DialogResult.OK;
                    else
                        System.Media.SystemSounds.Beep.Play();
                    return true;
                };
                Func<string> typed = () => input is ListBox ? (((ListBox)input).SelectedItem as string) : input != null ? input.Text : null;
                foreach (string name in DialogButtons.Reverse())
                {
                    Button b = new Button { Text = name, AutoSize = true, Width = 60, Margin = new Padding(1) };
                    string n = name;
                    b.Click += (s, e) => close(input == null ? n : n == "OK" ? typed() : null);
                    buttons.Controls.Add(b);
                    if (n == DefaultButton && input == null)
                        form.Shown += (s, e) => b.Focus();
                }
                form.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                        close(input != null ? typed() : form.ActiveControl is Button ? form.ActiveControl.Text : DefaultButton);
                    else if (e.KeyCode == Keys.Escape)
                        close(input == null && DialogButtons.Contains("Cancel") ? "Cancel" : null);
                    else
                        return;
                    e.Handled = e.SuppressKeyPress = true;
                };
                form.ShowDialog(owner);
                // Gives the keys back to the pendant (no window manager does it under Xvfb).
                (owner as Control)?.Focus();
                DialogResult = form.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
            }
        }
    }

    /// <summary>Number pad: shows a text and a value; the typed number comes back in Value.</summary>
    public class TpuPopupNumPad : TpuPopupBase
    {
        private static readonly TpuPopupNumPad _instance = new TpuPopupNumPad();
        private double _value;

        public static TpuPopupNumPad Instance
        {
            get { return _instance; }
        }

        public TpuPopupNumPad Set(double value, string text, object tag)
        {
            _value = value;
            Text = text;
            Tag = tag;
            return this;
        }

        public double Value
        {
            get { return _value; }
        }

        /// <summary>The value's text; a value that is a float (a calibration argument) as the float's shortest text.</summary>
        internal override string Initial
        {
            get { return (double)(float)_value == _value ? ((float)_value).ToString("R", CultureInfo.InvariantCulture) : _value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>Takes the typed number; the shown text accepted unchanged keeps the value as it was.</summary>
        internal override bool Accept(string answer)
        {
            return answer == Initial || double.TryParse(answer.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out _value);
        }
    }

    /// <summary>Alpha pad: a text to type; it comes back in Value.</summary>
    public class TpuPopupAlphaPad : TpuPopupBase
    {
        private static readonly TpuPopupAlphaPad _instance = new TpuPopupAlphaPad();
        internal bool _symbols = true;

        public static TpuPopupAlphaPad Instance
        {
            get { return _instance; }
        }

        public string Value { get; set; }

        public bool SetSymbolsEnabled
        {
            set { _symbols = value; }
        }

        internal override string Initial
        {
            get { return Value ?? string.Empty; }
        }

        internal override bool Accept(string answer)
        {
            if (!_symbols && answer.Any(c => !char.IsLetterOrDigit(c) && c != ' ' && c != '_' && c != '-'))
                return false;
            Value = answer;
            return true;
        }
    }

    /// <summary>A message with one button per flag of its Buttons; Result is the pressed one.</summary>
    public class TpuPopupMessage : TpuPopupBase
    {
        private readonly Buttons _buttons;
        private readonly Buttons _default;

        public TpuPopupMessage(string text, Buttons buttons, Buttons defaultButton) : this(text, buttons, defaultButton, null)
        {
        }

        public TpuPopupMessage(string text, Buttons buttons, Buttons defaultButton, object tag)
        {
            Text = text;
            _buttons = buttons;
            _default = defaultButton;
            Tag = tag;
        }

        public Buttons Result { get; private set; }

        internal override Control CreateInput()
        {
            return null;
        }

        internal override IEnumerable<string> DialogButtons
        {
            get
            {
                // Bottom1 places one button at the bottom: the default one (e.g. Cancel).
                if (_buttons == Buttons.Bottom1)
                    return new[] { NameOf(_default) };
                return NamesOf(_buttons);
            }
        }

        /// <summary>The names of the buttons among the flags; Question and Bottom1 mark a box's look, they are no buttons.</summary>
        internal static List<string> NamesOf(Buttons buttons)
        {
            return Enum.GetValues(typeof(Buttons)).Cast<Buttons>()
                .Where(b => b != Buttons.None && b < Buttons.Question && b != Buttons.CancelYesNo && (buttons & b) == b)
                .Select(NameOf).Distinct().ToList();
        }

        internal override string DefaultButton
        {
            get { return NameOf(_default); }
        }

        /// <summary>The name of a button: OK, Cancel, Yes, No, ...</summary>
        internal static string NameOf(Buttons button)
        {
            return button == Buttons.Ok ? "OK" : button.ToString();
        }

        internal override bool Accept(string answer)
        {
            Buttons b;
            if (!Enum.TryParse(answer, true, out b))
                return false;
            Result = b;
            return true;
        }
    }

    /// <summary>A list of items to pick one from, shown by their text (a device's is its name); Selection is the picked one.</summary>
    public class TpuPopupSelect : TpuPopupBase
    {
        private readonly IList _items;

        public TpuPopupSelect(string text, IList items)
        {
            Text = text;
            _items = items;
        }

        public object Selection { get; set; }

        internal override Control CreateInput()
        {
            ListBox list = new ListBox();
            foreach (object item in _items)
                list.Items.Add(System.Convert.ToString(item));
            list.SelectedIndex = Math.Max(_items.IndexOf(Selection), _items.Count > 0 ? 0 : -1);
            return list;
        }

        internal override bool Accept(string answer)
        {
            foreach (object item in _items)
                if (System.Convert.ToString(item) == answer)
                {
                    Selection = item;
                    return true;
                }
            return false;
        }
    }

    #endregion

    #region Property items

    public interface ITpuPropertyItem
    {
        IList<ITpuPropertyItem> Children { get; }
        bool Expanded { get; set; }
        bool ReadOnly { get; set; }
        object Tag { get; set; }
        string Name { get; }
        string Type { get; }
        object Value { get; }
        SolidBrush BackgroundBrush { get; set; }
    }

    /// <summary>An item of a property tree (system-info trees).</summary>
    public class TpuPropertyItem : ITpuPropertyItem
    {
        public TpuPropertyItem(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public IList<ITpuPropertyItem> Children { get; } = new List<ITpuPropertyItem>();
        public bool Expanded { get; set; }
        public bool ReadOnly { get; set; }
        public object Tag { get; set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public object Value { get; }
        public SolidBrush BackgroundBrush { get; set; }
    }

    #endregion
}

namespace DRAVEVIO.Robotics.Paint.Controls.IO.FileServices
{
    using DRAVEVIO.Robotics.Paint.IO.FileServices;
    using DRAVEVIO.Robotics.Paint.TPU.Controls;

    /// <summary>A file type the browser lists: its extension and icon.</summary>
    public class Filter
    {
        internal readonly string _extension;

        public Filter(string extension, Image icon)
        {
            _extension = extension.TrimStart('.', '*');
        }
    }

    /// <summary>Lists the files of a folder on the PIB that match its filters; Selection is the picked one.</summary>
    public class TpuPopupBrowser : TpuPopupBase
    {
        private readonly FileService _fs;
        private readonly string _path;
        private readonly List<Filter> _filters = new List<Filter>();

        public TpuPopupBrowser(FileService fs, string path, string file, string title)
        {
            _fs = fs;
            _path = path;
            Text = title;
        }

        public TpuPopupBrowser(FileService fs, string path, string title) : this(fs, path, null, title)
        {
        }

        public void AddFilter(Filter filter)
        {
            _filters.Add(filter);
        }

        public FileInfo Selection { get; private set; }

        private List<FileInfo> Files
        {
            get
            {
                return _fs.GetFiles(_path)
                    .Where(f => _filters.Any(x => f.Name.EndsWith("." + x._extension, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(f => f.Name).ToList();
            }
        }

        internal override Control CreateInput()
        {
            ListBox list = new ListBox();
            foreach (FileInfo f in Files)
                list.Items.Add(f.Name);
            if (list.Items.Count > 0)
                list.SelectedIndex = 0;
            return list;
        }

        internal override bool Accept(string answer)
        {
            Selection = Files.FirstOrDefault(f => f.Name == answer);
            return Selection != null;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Ips
{
    using ici.ips;

    /// <summary>Draws the attached purger: a cell with its state and purge timer.</summary>
    public class TpuPurge : TpuControlBase
    {
        private Purger _purger;
        private int _timer;

        /// <summary>Attaches the purger (null detaches) and follows its events.</summary>
        public void SetPurger(Purger purger)
        {
            if (_purger != null)
            {
                _purger.PurgeStateChanged -= Purger_PurgeStateChanged;
                _purger.PurgeTimerChanged -= Purger_Changed;
            }
            _purger = purger;
            if (_purger != null)
            {
                _purger.PurgeStateChanged += Purger_PurgeStateChanged;
                _purger.PurgeTimerChanged += Purger_Changed;
            }
            TpuInvalidate();
        }

        private void Purger_PurgeStateChanged(PurgeState value)
        {
            TpuInvalidate();
        }

        private void Purger_Changed(int value)
        {
            _timer = value;
            TpuInvalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.WhiteSmoke);
            Rectangle cell = new Rectangle(Width / 2 - 60, 10, 120, Height - 20);
            if (_purger == null)
            {
                g.DrawRectangle(Pens.Gray, cell);
                return;
            }
            PurgeState state = _purger.PurgeState;
            Color color = _purger.Purged ? Color.LightGreen : state == PurgeState.NonEx ? Color.Gainsboro :
                state == PurgeState.Purging ? Color.LightSkyBlue : Color.Khaki;
            using (SolidBrush brush = new SolidBrush(color))
                g.FillRectangle(brush, cell);
            g.DrawRectangle(Pens.Black, cell);
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(state + (state == PurgeState.Purging ? "\n" + _timer + " s" : string.Empty), Font, Brushes.Black, cell, sf);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Charts
{
    /// <summary>A point of a curve.</summary>
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    public class CurvePlot
    {
        public bool Enable { get; set; }
    }

    /// <summary>A curve of a chart: its points drawn as a line, with Plot a mark at each point.</summary>
    public class Curve
    {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.Black;
        public DashStyle DashStyle { get; set; } = DashStyle.Solid;
        public List<Point> Points { get; set; } = new List<Point>();
        public bool Enable { get; set; } = true;
        public CurvePlot Plot { get; } = new CurvePlot();

        /// <summary>
        /// Draws the curve; map turns chart coordinates (x, y) into pixels. A derived curve
        /// overrides it to draw more (call base.Draw for the line).
        /// </summary>
        protected internal virtual void Draw(Graphics g, Func<double, double, PointF> map)
        {
            if (Points == null || Points.Count == 0)
                return;
            PointF[] pixels = Points.Select(p => map(p.X, p.Y)).ToArray();
            using (Pen pen = new Pen(Color, 1.5f) { DashStyle = DashStyle })
                if (pixels.Length > 1)
                    g.DrawLines(pen, pixels);
            if (Plot.Enable)
                using (SolidBrush brush = new SolidBrush(Color))
                    foreach (PointF p in pixels)
                        g.FillRectangle(brush, p.X - 2, p.Y - 2, 4, 4);
        }
    }

    /// <summary>An XY chart: header, axes with labels and ranges, and its enabled curves.</summary>
    public class ChartXY : TpuControlBase
    {
        public bool AutoScale { get; set; }
        public string Header { get; set; } = string.Empty;
        public string XAxisLabel { get; set; } = string.Empty;
        public string YAxisLabel { get; set; } = string.Empty;
        /// <summary>The header and the axis labels are always shown (the screens show them).</summary>
        public bool ShowHeader { get; set; }
        public bool ShowXAxisLabel { get; set; }
        public bool ShowYAxisLabel { get; set; }
        public double Spacing { get; set; } = 30;
        public double XMin { get; set; }
        public double XMax { get; set; } = 100;
        public double YMin { get; set; }
        public double YMax { get; set; } = 100;
        public List<Curve> Curves { get; } = new List<Curve>();

        /// <summary>Fits the ranges to the points of the enabled curves.</summary>
        private void Fit()
        {
            List<Point> points = Curves.Where(c => c.Enable && c.Points != null).SelectMany(c => c.Points).ToList();
            if (points.Count == 0)
                return;
            XMin = points.Min(p => p.X);
            XMax = points.Max(p => p.X);
            YMin = points.Min(p => p.Y);
            YMax = points.Max(p => p.Y);
            double dy = YMax - YMin == 0 ? 1 : (YMax - YMin) * 0.05;
            YMin -= dy;
            YMax += dy;
            if (XMax == XMin)
                XMax = XMin + 1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.Clear(BackColor);
                if (AutoScale)
                    Fit();
                float left = (float)Spacing + 12, top = 18;
                float bottom = Height - 30, right = Width - 8;
                RectangleF area = new RectangleF(left, top, Math.Max(1, right - left), Math.Max(1, bottom - top));
                Func<double, double, PointF> map = (x, y) => new PointF(
                    area.Left + (float)((x - XMin) / (XMax - XMin == 0 ? 1 : XMax - XMin) * area.Width),
                    area.Bottom - (float)((y - YMin) / (YMax - YMin == 0 ? 1 : YMax - YMin) * area.Height));
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                {
                    g.DrawString(Header, Font, Brushes.Black, new RectangleF(0, 2, Width, 16), center);
                    g.DrawString(XAxisLabel, Font, Brushes.Black, new RectangleF(area.Left, Height - 14, area.Width, 14), center);
                    g.DrawString(YAxisLabel, Font, Brushes.Black, 0, top - 14);
                    g.DrawString(Format(XMin), Font, Brushes.Gray, area.Left - 10, area.Bottom + 2);
                    g.DrawString(Format(XMax), Font, Brushes.Gray, new RectangleF(area.Right - 60, area.Bottom + 2, 60, 14), new StringFormat { Alignment = StringAlignment.Far });
                    g.DrawString(Format(YMin), Font, Brushes.Gray, new RectangleF(0, area.Bottom - 12, left - 2, 14), new StringFormat { Alignment = StringAlignment.Far });
                    g.DrawString(Format(YMax), Font, Brushes.Gray, new RectangleF(0, area.Top, left - 2, 14), new StringFormat { Alignment = StringAlignment.Far });
                }
                g.DrawLine(Pens.Black, area.Left, area.Top, area.Left, area.Bottom);
                g.DrawLine(Pens.Black, area.Left, area.Bottom, area.Right, area.Bottom);
                g.SetClip(area);
                foreach (Curve curve in Curves.Where(c => c.Enable).ToList())
                    curve.Draw(g, map);
                g.ResetClip();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private static string Format(double value)
        {
            return value.ToString("G4", CultureInfo.InvariantCulture);
        }
    }
}
