// Stand-in for the commercial Resco mobile controls (not served): AdvancedList, DetailView,
// CommonControls and OutlookControls, with the types and members that 004_Resco calls, built on
// System.Windows.Forms controls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Resco.Controls.AdvancedList
{
    /// <summary>
    /// AdvancedList draws one text row per item of an IList data source, and RowCollection rebuilds
    /// its Row objects whenever that item count changes, so a Row kept across such a change is no
    /// longer one of DataRows. Each DetailView item owns a panel holding a left-docked label and a
    /// fill-docked editor. ItemCollection adds that panel to the view's controls or removes it.
    /// Each editor's change event is raised again as the item's Changed event.
    /// </summary>
    public delegate void RowEnteredEventHandler(object sender, RowEnteredEventArgs e);
    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public class Row
    {
        internal Row(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(Row row)
        {
            Row = row;
        }

        public Row Row { get; private set; }
    }

    public class RowEnteredEventArgs : EventArgs
    {
        public RowEnteredEventArgs(int rowIndex)
        {
            RowIndex = rowIndex;
        }

        public int RowIndex { get; private set; }
    }

    /// <summary>The rows of the list, one for each item of the data source.</summary>
    public class RowCollection
    {
        private readonly AdvancedList _owner;
        private Row[] _rows = new Row[0];

        internal RowCollection(AdvancedList owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return Rows.Length; }
        }

        public Row this[int index]
        {
            get { return Rows[index]; }
        }

        private Row[] Rows
        {
            get
            {
                var list = _owner.DataSource as IList;
                int count = list != null ? list.Count : 0;
                if (_rows.Length != count)
                {
                    _rows = new Row[count];
                    for (int i = 0; i < count; i++)
                        _rows[i] = new Row(i);
                }
                return _rows;
            }
        }
    }

    /// <summary>A list drawing one text row for each item of its IList data source; a click
    /// selects a row, a double click or the Enter key enters the selected row.</summary>
    public class AdvancedList : Control
    {
        private object _dataSource;
        private Row _selectedRow;

        public AdvancedList()
        {
            DataRows = new RowCollection(this);
            RowHeight = 20;
            DoubleBuffered = true;
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                SelectedRow = null;
                Invalidate();
            }
        }

        public RowCollection DataRows { get; private set; }
        public int RowHeight { get; set; }

        public Row SelectedRow
        {
            get { return _selectedRow; }
            set
            {
                if (_selectedRow == value)
                    return;
                _selectedRow = value;
                Invalidate();
                if (RowSelect != null)
                    RowSelect(this, new RowEventArgs(value));
            }
        }

        public event RowEventHandler RowSelect;
        public event RowEnteredEventHandler RowEntered;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var list = _dataSource as IList;
            if (list == null)
                return;
            for (int i = 0; i < DataRows.Count; i++)
            {
                var row = new Rectangle(0, i * RowHeight, Width, RowHeight);
                if (DataRows[i] == _selectedRow)
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, row);
                TextRenderer.DrawText(e.Graphics, Convert.ToString(list[i]), Font, row, ForeColor, TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int index = e.Y / Math.Max(1, RowHeight);
            if (index >= 0 && index < DataRows.Count)
                SelectedRow = DataRows[index];
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            EnterSelectedRow();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
                EnterSelectedRow();
        }

        private void EnterSelectedRow()
        {
            if (_selectedRow != null && RowEntered != null)
                RowEntered(this, new RowEnteredEventArgs(_selectedRow.Index));
        }
    }
}

namespace Resco.Controls.DetailView
{
    public delegate void ItemEventHandler(object sender, ItemEventArgs e);

    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(Item item)
        {
            Item = item;
        }

        public Item Item { get; private set; }
    }

    /// <summary>A panel showing its items as rows of a label and an editor.</summary>
    public class DetailView : Panel
    {
        public DetailView()
        {
            AutoScroll = true;
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }
    }

    public class ItemCollection : Collection<Item>
    {
        private readonly DetailView _owner;

        internal ItemCollection(DetailView owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Item item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            _owner.Controls.Add(item.Row);
            _owner.Controls.SetChildIndex(item.Row, 0);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.Controls.Remove(item.Row);
            item.Parent = null;
        }
    }

    /// <summary>An item: a row with a label and the editor control that holds its value.</summary>
    public abstract class Item
    {
        private readonly Label _label = new Label { Dock = DockStyle.Left, Width = 80 };

        protected Item(Control editor)
        {
            editor.Dock = DockStyle.Fill;
            Row = new Panel { Dock = DockStyle.Top, Height = editor.PreferredSize.Height + 4 };
            Row.Controls.Add(editor);
            Row.Controls.Add(_label);
        }

        public Control Parent { get; internal set; }

        public string Label
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        public event ItemEventHandler Changed;

        internal Panel Row { get; private set; }

        protected void OnChanged()
        {
            if (Changed != null)
                Changed(this, new ItemEventArgs(this));
        }
    }

    public class ItemTextBox : Item
    {
        private readonly TextBox _textBox;
        private readonly ErrorProvider _errorProvider = new ErrorProvider();

        public ItemTextBox() : this(new TextBox())
        {
        }

        private ItemTextBox(TextBox textBox) : base(textBox)
        {
            _textBox = textBox;
            _textBox.TextChanged += (sender, e) => OnChanged();
        }

        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        /// <summary>Shown beside the text box; null or empty clears it.</summary>
        public string ErrorMessage
        {
            get { return _errorProvider.GetError(_textBox); }
            set { _errorProvider.SetError(_textBox, value ?? string.Empty); }
        }
    }

    public class ItemCheckBox : Item
    {
        private readonly CheckBox _checkBox;

        public ItemCheckBox() : this(new CheckBox { ThreeState = true })
        {
        }

        private ItemCheckBox(CheckBox checkBox) : base(checkBox)
        {
            _checkBox = checkBox;
            _checkBox.CheckStateChanged += (sender, e) => OnChanged();
        }

        public CheckState CheckState
        {
            get { return _checkBox.CheckState; }
            set { _checkBox.CheckState = value; }
        }
    }

    public class ItemNumeric : Item
    {
        private readonly NumericUpDown _numeric;

        public ItemNumeric() : this(new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 2 })
        {
        }

        private ItemNumeric(NumericUpDown numeric) : base(numeric)
        {
            _numeric = numeric;
            _numeric.ValueChanged += (sender, e) => OnChanged();
        }

        public double Value
        {
            get { return (double)_numeric.Value; }
            set { _numeric.Value = (decimal)value; }
        }
    }

    /// <summary>A drop-down list; a value not yet in the list is added to it.</summary>
    public class ItemComboBox : Item
    {
        private readonly ComboBox _comboBox;

        public ItemComboBox() : this(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
        {
        }

        private ItemComboBox(ComboBox comboBox) : base(comboBox)
        {
            _comboBox = comboBox;
            _comboBox.SelectedIndexChanged += (sender, e) => OnChanged();
        }

        public object Value
        {
            get { return _comboBox.SelectedItem; }
            set
            {
                if (value != null && !_comboBox.Items.Contains(value))
                    _comboBox.Items.Add(value);
                _comboBox.SelectedItem = value;
            }
        }
    }
}

namespace Resco.Controls.CommonControls
{
    /// <summary>A check box that raises CheckedChanged on every change of CheckState.</summary>
    public class TouchCheckBox : CheckBox
    {
        private bool _checkedBefore;

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            // Checked stays true between Checked and Indeterminate, where CheckBox itself is silent.
            if (Checked == _checkedBefore)
                OnCheckedChanged(e);
            _checkedBefore = Checked;
        }
    }

    /// <summary>A toolbar item and its images for each state and resolution.</summary>
    public class ToolbarItem
    {
        public Image ImageDefault { get; set; }
        public Image ImageDisabled { get; set; }
        public Image ImagePressed { get; set; }
        public Image ImageDefaultVGA { get; set; }
        public Image ImageDisabledVGA { get; set; }
        public Image ImagePressedVGA { get; set; }
    }
}

namespace Resco.Controls.OutlookControls
{
    /// <summary>A button showing an image.</summary>
    public class ImageButton : Button
    {
    }
}
