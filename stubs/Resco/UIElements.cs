// Stand-in for the commercial Resco UIElements library (not served): a small element tree on
// System.Windows.Forms with the types and members that 004_Resco calls. A UIElementControl hosts
// root elements, paints them and sends mouse and key input to the element under the pointer.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Resco.UIElements.Controls;

namespace Resco.UIElements
{
    /// <summary>
    /// Builds an element tree on a Windows Forms control and routes painting and input through it.
    /// Roots added to UIElementControl.Elements get that control as ElementContainer, and each
    /// element finds it by walking Parent up to the root, so Invalidate reaches a control only for
    /// trees hosted that way. Hit tests scan roots and children from last to first, so the last
    /// added, last painted element wins. A press focuses the hit element unless GettingFocus
    /// cancels; more than 10 pixels of horizontal plus vertical travel starts a gesture; a left
    /// release over the pressed element without a gesture is a click.
    /// </summary>
    public delegate void UIMouseEventHandler(object sender, UIMouseEventArgs e);
    public delegate void UIContextMenuPopupEventHandler(object sender, UIContextMenuPopupEventArgs e);
    public delegate void UIInvalidateEventHandler(object sender, UIInvalidateEventArgs e);
    public delegate void UIPaintEventHandler(object sender, UIPaintEventArgs e, Rectangle rect);

    public class UIMouseEventArgs : EventArgs
    {
        public UIMouseEventArgs(MouseButtons button, Point location)
        {
            Button = button;
            Location = location;
        }

        public MouseButtons Button { get; private set; }
        public Point Location { get; private set; }
    }

    public class UIContextMenuPopupEventArgs : CancelEventArgs
    {
        public UIContextMenuPopupEventArgs(Point location)
        {
            Location = location;
        }

        public Point Location { get; private set; }
    }

    public class UIInvalidateEventArgs : EventArgs
    {
        public UIInvalidateEventArgs(Rectangle invalidRect)
        {
            InvalidRect = invalidRect;
        }

        public Rectangle InvalidRect { get; private set; }
    }

    public class UIPaintEventArgs : EventArgs
    {
        public UIPaintEventArgs(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; private set; }
    }

    /// <summary>An element of the tree; its bounds are relative to the hosting control.</summary>
    public class UIElement : Component
    {
        private bool _enabled = true;
        private bool _visible = true;
        private Rectangle _bounds;

        public UIControl Parent { get; private set; }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Invalidate(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                Raise(VisibleChanged, EventArgs.Empty);
                Invalidate();
            }
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                _bounds = value;
                Raise(LayoutChanged, EventArgs.Empty);
                Invalidate();
            }
        }

        public event UIMouseEventHandler Click;
        public event UIMouseEventHandler MouseDown;
        public event UIMouseEventHandler MouseUp;
        public event UIMouseEventHandler MouseMove;
        public event UIMouseEventHandler MouseGestureStarted;
        public event UIContextMenuPopupEventHandler ContextMenuPopup;
        public event CancelEventHandler GettingFocus;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event EventHandler LayoutChanged;
        public event EventHandler ParentChanged;
        public event EventHandler VisibleChanged;
        public event UIInvalidateEventHandler Invalidated;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event UIPaintEventHandler Paint;

        /// <summary>The control that hosts this element's tree, found through the root.</summary>
        protected UIElementControl Host
        {
            get
            {
                UIElement root = this;
                while (root.Parent != null)
                    root = root.Parent;
                var rectangle = root as UIRectangle;
                return rectangle != null ? rectangle.ElementContainer : null;
            }
        }

        public void Invalidate()
        {
            if (Invalidated != null)
                Invalidated(this, new UIInvalidateEventArgs(_bounds));
            var host = Host;
            if (host != null)
                host.Invalidate(_bounds);
        }

        internal void SetParent(UIControl parent)
        {
            Parent = parent;
            Raise(ParentChanged, EventArgs.Empty);
        }

        internal virtual UIElement HitTest(Point point)
        {
            return _visible && _bounds.Contains(point) ? this : null;
        }

        protected internal virtual void OnPaint(Graphics graphics)
        {
            if (Paint != null)
                Paint(this, new UIPaintEventArgs(graphics), _bounds);
        }

        protected internal virtual void OnMouseDown(UIMouseEventArgs e)
        {
            if (MouseDown != null)
                MouseDown(this, e);
            if (e.Button == MouseButtons.Right && ContextMenuPopup != null)
                ContextMenuPopup(this, new UIContextMenuPopupEventArgs(e.Location));
        }

        protected internal virtual void OnMouseMove(UIMouseEventArgs e, bool gestureStarted)
        {
            if (MouseMove != null)
                MouseMove(this, e);
            if (gestureStarted && MouseGestureStarted != null)
                MouseGestureStarted(this, e);
        }

        protected internal virtual void OnMouseUp(UIMouseEventArgs e, bool click)
        {
            if (MouseUp != null)
                MouseUp(this, e);
            if (click && _enabled && Click != null)
                Click(this, e);
        }

        internal bool OnGettingFocus()
        {
            var args = new CancelEventArgs();
            if (GettingFocus != null)
                GettingFocus(this, args);
            return !args.Cancel;
        }

        internal void OnFocus(bool got)
        {
            Raise(got ? GotFocus : LostFocus, EventArgs.Empty);
        }

        internal void OnKey(KeyEventArgs e, bool down)
        {
            var handler = down ? KeyDown : KeyUp;
            if (handler != null)
                handler(this, e);
        }

        internal void OnKeyPress(KeyPressEventArgs e)
        {
            if (KeyPress != null)
                KeyPress(this, e);
        }

        private void Raise(EventHandler handler, EventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }
    }

    public class UIRectangle : UIElement
    {
        /// <summary>The hosting control; set for a root element only.</summary>
        public UIElementControl ElementContainer { get; internal set; }
    }

    /// <summary>An element with children and a data context.</summary>
    public class UIControl : UIRectangle
    {
        public UIControl()
        {
            Children = new UIElementCollection(this);
        }

        public object DataContext { get; set; }

        public UIElementCollection Children { get; private set; }

        internal override UIElement HitTest(Point point)
        {
            if (base.HitTest(point) == null)
                return null;
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                var hit = Children[i].HitTest(point);
                if (hit != null)
                    return hit;
            }
            return this;
        }

        protected internal override void OnPaint(Graphics graphics)
        {
            base.OnPaint(graphics);
            foreach (var child in Children)
            {
                if (child.Visible)
                    child.OnPaint(graphics);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in Children)
                    child.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIControl _owner;

        internal UIElementCollection(UIControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            item.SetParent(_owner);
            _owner.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.SetParent(null);
            _owner.Invalidate();
        }
    }

    /// <summary>A list of option items, one row each; a click selects the row.</summary>
    public class UIOptionView : UIControl
    {
        private OptionItem _selectedItem;

        public UIOptionView()
        {
            Items = new OptionItemCollection(this);
            RowHeight = 24;
        }

        public OptionItemCollection Items { get; private set; }
        public int RowHeight { get; set; }

        public OptionItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                    return;
                // The args carry the item selected while the selection is changing, so a handler
                // can keep it selected.
                var args = new UIOptionViewSelectionEventArgs(_selectedItem);
                if (SelectionChanging != null)
                    SelectionChanging(this, args);
                if (args.Cancel)
                    return;
                _selectedItem = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public event EventHandler<UIOptionActionEventArgs> ItemChanged;
        public event EventHandler<UIOptionViewSelectionEventArgs> SelectionChanging;
        public event EventHandler SelectionChanged;
        public event CancelEventHandler Validating;

        /// <summary>Raises Validating; returns false when a handler cancels it.</summary>
        public bool Validate()
        {
            var args = new CancelEventArgs();
            if (Validating != null)
                Validating(this, args);
            return !args.Cancel;
        }

        internal void OnItemChanged(OptionItem item)
        {
            if (ItemChanged != null)
                ItemChanged(this, new UIOptionActionEventArgs(item));
            Invalidate();
        }

        protected internal override void OnPaint(Graphics graphics)
        {
            base.OnPaint(graphics);
            int y = Bounds.Top;
            foreach (var item in Items)
            {
                var row = new Rectangle(Bounds.Left, y, Bounds.Width, RowHeight);
                if (item == _selectedItem)
                    graphics.FillRectangle(SystemBrushes.Highlight, row);
                TextRenderer.DrawText(graphics, item.Label + "  " + item.DisplayText, SystemFonts.DefaultFont, row, SystemColors.ControlText, TextFormatFlags.VerticalCenter);
                y += RowHeight;
            }
        }

        protected internal override void OnMouseUp(UIMouseEventArgs e, bool click)
        {
            base.OnMouseUp(e, click);
            int index = (e.Location.Y - Bounds.Top) / Math.Max(1, RowHeight);
            if (click && index >= 0 && index < Items.Count)
                SelectedItem = Items[index];
        }
    }

    public class OptionItemCollection : Collection<OptionItem>
    {
        internal OptionItemCollection(UIOptionView owner)
        {
            Owner = owner;
        }

        public UIOptionView Owner { get; private set; }

        protected override void InsertItem(int index, OptionItem item)
        {
            base.InsertItem(index, item);
            item.ParentCollection = this;
        }
    }

    public abstract class OptionItem
    {
        public string Label { get; set; }
        public OptionItemCollection ParentCollection { get; internal set; }

        internal abstract string DisplayText { get; }

        /// <summary>Tells the owning view that the value changed.</summary>
        protected void OnChanged()
        {
            if (ParentCollection != null)
                ParentCollection.Owner.OnItemChanged(this);
        }
    }

    public class OptionCheckBox : OptionItem
    {
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                OnChanged();
            }
        }

        internal override string DisplayText
        {
            get { return _checked ? "[x]" : "[ ]"; }
        }
    }

    public class OptionSwitchButton : OptionCheckBox
    {
        internal override string DisplayText
        {
            get { return Checked ? "ON" : "OFF"; }
        }
    }

    /// <summary>Checking a radio box unchecks the other radio boxes of the same view.</summary>
    public class OptionRadioBox : OptionCheckBox
    {
        public new bool Checked
        {
            get { return base.Checked; }
            set
            {
                // Unchecks the others first: their change notices must come before this one's.
                if (value && ParentCollection != null)
                    foreach (var item in ParentCollection)
                    {
                        var other = item as OptionRadioBox;
                        if (other != null && other != this)
                            other.Checked = false;
                    }
                base.Checked = value;
            }
        }

        internal override string DisplayText
        {
            get { return Checked ? "(o)" : "( )"; }
        }
    }

    public class OptionDateTime : OptionItem
    {
        private DateTime _value;

        public DateTime Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnChanged();
            }
        }

        internal override string DisplayText
        {
            get { return _value.ToString("g"); }
        }
    }

    public class OptionTextBox : OptionItem
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                if (_text == value)
                    return;
                _text = value;
                OnChanged();
            }
        }

        internal override string DisplayText
        {
            get { return _text; }
        }
    }

    public class UIOptionActionEventArgs : EventArgs
    {
        public UIOptionActionEventArgs(OptionItem item)
        {
            Item = item;
        }

        public OptionItem Item { get; private set; }
    }

    public class UIOptionViewSelectionEventArgs : CancelEventArgs
    {
        public UIOptionViewSelectionEventArgs(OptionItem selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public OptionItem SelectedItem { get; private set; }
    }
}

namespace Resco.UIElements.Controls
{
    /// <summary>The Windows Forms control that hosts root elements.</summary>
    public class UIElementControl : Control
    {
        private const int GestureDistance = 10;
        private UIElement _pressed;
        private UIElement _focused;
        private Point _pressPoint;
        private bool _gesture;

        public UIElementControl()
        {
            Elements = new RootCollection(this);
            DoubleBuffered = true;
        }

        public Collection<UIRectangle> Elements { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var element in Elements)
            {
                if (element.Visible)
                    element.OnPaint(e.Graphics);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _pressed = HitTest(e.Location);
            _pressPoint = e.Location;
            _gesture = false;
            if (_pressed == null)
                return;
            SetFocus(_pressed);
            _pressed.OnMouseDown(new UIMouseEventArgs(e.Button, e.Location));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var target = _pressed ?? HitTest(e.Location);
            if (target == null)
                return;
            bool started = false;
            if (_pressed != null && !_gesture
                && Math.Abs(e.X - _pressPoint.X) + Math.Abs(e.Y - _pressPoint.Y) > GestureDistance)
            {
                _gesture = started = true;
            }
            target.OnMouseMove(new UIMouseEventArgs(e.Button, e.Location), started);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var pressed = _pressed;
            _pressed = null;
            if (pressed == null)
                return;
            bool click = !_gesture && e.Button == MouseButtons.Left && HitTest(e.Location) == pressed;
            pressed.OnMouseUp(new UIMouseEventArgs(e.Button, e.Location), click);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_focused != null)
                _focused.OnKey(e, true);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (_focused != null)
                _focused.OnKey(e, false);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (_focused != null)
                _focused.OnKeyPress(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var element in Elements)
                    element.Dispose();
            }
            base.Dispose(disposing);
        }

        private UIElement HitTest(Point point)
        {
            for (int i = Elements.Count - 1; i >= 0; i--)
            {
                var hit = Elements[i].HitTest(point);
                if (hit != null)
                    return hit;
            }
            return null;
        }

        private void SetFocus(UIElement element)
        {
            if (element == _focused || !element.OnGettingFocus())
                return;
            if (_focused != null)
                _focused.OnFocus(false);
            _focused = element;
            element.OnFocus(true);
        }

        private sealed class RootCollection : Collection<UIRectangle>
        {
            private readonly UIElementControl _owner;

            public RootCollection(UIElementControl owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, UIRectangle item)
            {
                base.InsertItem(index, item);
                item.ElementContainer = _owner;
                _owner.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                this[index].ElementContainer = null;
                base.RemoveItem(index);
                _owner.Invalidate();
            }
        }
    }
}
